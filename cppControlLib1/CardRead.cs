/*
 * Shows a fixed modal dialog that reads one card through Module1 while it is being constructed,
 * then lists the decoded fields one line per list box item. CardInfo picks the decoder from byte
 * 0: 1 goes to the guest-card path, 2 to the operation-card path, and anything else is reported as
 * blank. Operation cards are split further on the high nibble of byte 12. Every path shares the
 * same small formatters for card number, address, cipher and timestamps, and all of them read
 * fixed offsets from one pinned buffer.
 */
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
			// If InitializeComponent or the card read throws, the finally block disposes the
			// half-built form before the exception leaves the constructor.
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
			if (components != null)
			{
				components.Dispose();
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
			// The type sits in the top four bits of byte 12, so 0x72 >> 4 = 7 selects the clear
			// card; type 4 and any value outside 2-10 show only the card number.
			switch (Message[12] >> 4)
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
			byte b = Message[12];
			// Byte 12 packs three fields: for 0xA6, (b & 0xC) >> 2 = 1 is the cipher mode, b & 3 =
			// 2 is the level, and b >> 5 = 5 is the open mode.
			DisplayCheckCipher(Message + 9, (byte)((b & 0xC) >> 2), (byte)(b & 3));
			DisplayOpenMode((byte)(Message[12] >> 5));
			DisplayGeneralTimeMode(Message);
		}

		private unsafe void CardInfo()
		{
			byte[] card = new byte[Module1.CardSize];
			// Only codes 1 and 2 stop here with a message; any other result goes on to decode the
			// buffer.
			switch (Module1.ReadCard(card))
			{
				case 1:
					this.CardMessage.Items.Add("COM" + Module1.ComNumber + " portunda kart kodlayıcı cevap vermiyor");
					return;
				case 2:
					this.CardMessage.Items.Add("Kart kodlayıcı üzerinde kart yok");
					return;
			}
			// The array is pinned so the display methods can index it through a raw pointer, so
			// every offset they use must stay inside Module1.CardSize.
			fixed (byte* Message = card)
			{
				if (card[0] == 1)
				{
					DisplayGeneralCard(Message);
				}
				else if (card[0] == 2)
				{
					DisplayOperateCard(Message);
				}
				else
				{
					this.CardMessage.Items.Add("Boş kart");
				}
			}
		}

		private unsafe void DisplayCardNumber(byte* Message)
		{
			// Bytes 1-3 form a big-endian 24-bit number, so 01 02 03 gives 66051.
			this.CardMessage.Items.Add("Kart No : " + ((Message[1] << 16) | (Message[2] << 8) | Message[3]));
		}

		private unsafe void DisplayCheckAddr(byte* Message)
		{
			this.CardMessage.Items.Add("Otel : " + ((Message[4] << 8) | Message[5]));
			this.CardMessage.Items.Add(string.Format("Bina : {0}  Kat : {1}  Oda : {2}  Kapı : {3}", Message[6], Message[7], Message[8], Message[13]));
		}

		private unsafe void DisplayCheckCipher(byte* cipher, byte mode, byte level)
		{
			this.CardMessage.Items.Add(string.Format("Şifre : {0:X2}{1:X2}{2:X2}  Şifre modu : {3}  Şifre seviyesi : {4}", cipher[0], cipher[1], cipher[2], mode, level));
		}

		private void DisplayOpenMode(byte mode)
		{
			this.CardMessage.Items.Add("Açma modu : " + mode);
		}

		private unsafe void DisplayGeneralTimeMode(byte* Message)
		{
			this.CardMessage.Items.Add("Başlangıç : " + TimeText(Message + 14));
			this.CardMessage.Items.Add("Bitiş : " + TimeText(Message + 20));
		}

		private unsafe string TimeText(byte* time)
		{
			// The bytes are stored as year, month, day but printed day first with a fixed 20
			// century prefix, so 24 05 07 13 30 00 shows as 07.05.2024 13:30:00.
			return string.Format("{2:00}.{1:00}.20{0:00} {3:00}:{4:00}:{5:00}", time[0], time[1], time[2], time[3], time[4], time[5]);
		}

		private unsafe void DisplayCipherCard(byte* Message)
		{
			this.CardMessage.Items.Add("Kart türü : Şifre kartı");
			DisplayCheckCipher(Message + 9, (byte)((Message[12] & 0xC) >> 2), (byte)(Message[12] & 3));
		}

		private unsafe void DisplayParameterCard(byte* Message)
		{
			this.CardMessage.Items.Add("Kart türü : Parametre kartı");
			DisplayCheckAddr(Message);
		}

		private unsafe void DisplayAddGroupCard(byte* Message)
		{
			this.CardMessage.Items.Add("Kart türü : Grup ekleme kartı");
			DisplayCheckAddr(Message);
		}

		private unsafe void DisplayDelGroupCard(byte* Message)
		{
			this.CardMessage.Items.Add("Kart türü : Grup silme kartı");
			DisplayCheckAddr(Message);
		}

		private unsafe void DisplayClearCard(byte* Message)
		{
			this.CardMessage.Items.Add("Kart türü : Kayıt silme kartı");
			DisplayCheckAddr(Message);
		}

		private unsafe void DisplayClockCard(byte* Message)
		{
			this.CardMessage.Items.Add("Kart türü : Saat kartı");
			this.CardMessage.Items.Add("Saat : " + TimeText(Message + 14));
		}

		private unsafe void DisplayTerminateCard(byte* Message)
		{
			this.CardMessage.Items.Add("Kart türü : İptal kartı");
			DisplayGeneralTimeMode(Message);
		}

		private unsafe void DisplayMotherCard(byte* Message)
		{
			this.CardMessage.Items.Add("Kart türü : Ana kart");
			DisplayCheckAddr(Message);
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
					// Base disposal runs even if disposing the components container throws.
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
