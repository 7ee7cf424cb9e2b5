using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace cppControlLib1
{
	public partial class CardRead : Form
	{
		private ListBox CardMessage;

		private Button button1;

		private Label Label5;

		private Container components;

		public CardRead()
		{
			bool constructed = false;
			try
			{
				InitializeComponent();
				CardInfo();
				constructed = true;
			}
			finally
			{
				if (!constructed)
				{
					base.Dispose(true);
				}
			}
		}

		private void DisposeComponents()
		{
			Container container = components;
			if (container != null)
			{
				((IDisposable)container).Dispose();
			}
		}

		private void InitializeComponent()
		{
			this.CardMessage = new ListBox();
			this.button1 = new Button();
			this.Label5 = new Label();
			base.SuspendLayout();
			this.CardMessage.FormattingEnabled = true;
			this.CardMessage.Location = new Point(23, 54);
			this.CardMessage.Name = "CardMessage";
			this.CardMessage.Size = new Size(377, 381);
			this.CardMessage.TabIndex = 0;
			this.button1.Location = new Point(316, 449);
			this.button1.Name = "button1";
			this.button1.Size = new Size(74, 55);
			this.button1.TabIndex = 1;
			this.button1.Text = "Kapat";
			this.button1.UseVisualStyleBackColor = true;
			this.button1.Click += new EventHandler(button1_Click);
			this.Label5.AutoSize = true;
			this.Label5.Location = new Point(20, 28);
			this.Label5.Name = "Label5";
			this.Label5.Size = new Size(133, 13);
			this.Label5.TabIndex = 2;
			this.Label5.Text = "Detaylı kart okuma sonucu";
			base.AutoScaleDimensions = new SizeF(6f, 13f);
			base.AutoScaleMode = AutoScaleMode.Font;
			base.ClientSize = new Size(422, 516);
			base.ControlBox = false;
			base.Controls.Add(this.Label5);
			base.Controls.Add(this.button1);
			base.Controls.Add(this.CardMessage);
			base.FormBorderStyle = FormBorderStyle.FixedDialog;
			base.MaximizeBox = false;
			base.MinimizeBox = false;
			base.Name = "CardRead";
			base.ShowInTaskbar = false;
			base.StartPosition = FormStartPosition.CenterScreen;
			this.Text = "KART";
			base.ResumeLayout(false);
			base.PerformLayout();
		}

		private void button1_Click(object sender, EventArgs e)
		{
			Close();
		}

		private unsafe void DisplayOperateCard(byte* Message)
		{
			DisplayCardNumber(Message);
			switch (*(Message + 12) >> 4)
			{
				case 2:
					DisplayCipherCard(Message);
					break;
				case 3:
					DisplayParameterCard(Message);
					break;
				case 4:
					break;
				case 5:
					DisplayAddGroupCard(Message);
					break;
				case 6:
					DisplayDelGroupCard(Message);
					break;
				case 7:
					DisplayClearCard(Message);
					break;
				case 8:
					DisplayClockCard(Message);
					break;
				case 9:
					DisplayTerminateCard(Message);
					break;
				case 10:
					DisplayMotherCard(Message);
					break;
			}
		}

		private unsafe void DisplayGeneralCard(byte* Message)
		{
			DisplayCardNumber(Message);
			DisplayCheckAddr(Message);
			byte b = *(Message + 12);
			DisplayCheckCipher(Message + 9, (byte)((uint)(b & 0xC) >> 2), (byte)(b & 3));
			DisplayOpenMode((byte)(*(Message + 12) >> 5));
			DisplayGeneralTimeMode(Message);
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				try
				{
					DisposeComponents();
				}
				finally
				{
					base.Dispose(true);
				}
			}
			else
			{
				base.Dispose(false);
			}
		}
	}
}
