using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace cppControlLib1
{
	public class cppControlLib1Control : UserControl
	{
		private Button button1;

		private Container components;

		public cppControlLib1Control()
		{
			bool constructed = false;
			try
			{
				InitializeComponent();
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
			this.button1 = new Button();
			base.SuspendLayout();
			this.button1.Location = new Point(328, 48);
			this.button1.Name = "button1";
			this.button1.Size = new Size(93, 54);
			this.button1.TabIndex = 0;
			this.button1.Text = "button1";
			this.button1.UseVisualStyleBackColor = true;
			EventHandler value = new EventHandler(button1_Click);
			this.button1.Click += value;
			base.AutoScaleDimensions = new SizeF(6f, 13f);
			base.AutoScaleMode = AutoScaleMode.Font;
			base.Controls.Add(this.button1);
			base.Name = "cppControlLib1Control";
			base.Size = new Size(538, 211);
			base.ResumeLayout(false);
		}

		private void button1_Click(object sender, EventArgs e)
		{
		}

		public string TestPort()
		{
			if (Module1.ResetSlaveNode() == 0)
			{
				return "OK";
			}
			return "HATA";
		}

		public void CardInformation()
		{
			new CardRead().ShowDialog();
		}

		public unsafe string ClearRecordsAll(int chipNo)
		{
			int num = chipNo;
			if (Module1.InitCOM(Module1.ComNumber) != 0)
			{
				return "HATA";
			}
			switch (chipNo)
			{
				case 0:
					num = 4;
					break;
				case 1:
					num = 5;
					break;
				case 2:
					num = 6;
					break;
			}
			if (Module1.ClearRecords(num) == 0)
			{
				return "OK";
			}
			if (Module1.hComm != null)
			{
				Module1.CloseHandle(Module1.hComm);
			}
			return "HATA";
		}

		public void SetComPort(int comno)
		{
			Module1.ComNumber = comno;
		}

		public int GetComPort()
		{
			return Module1.ComNumber;
		}

		public void SetBaudrate(uint baudrate)
		{
			Module1.Baudrate = baudrate;
		}

		public uint GetBaudrate()
		{
			return Module1.Baudrate;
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
