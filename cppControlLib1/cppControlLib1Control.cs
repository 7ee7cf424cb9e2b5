/*
 * Gives a host a control whose public methods drive the card encoder through Module1's static
 * state: port and baud setters, a port test, record clearing, card reading and card writing. Card
 * builders fill a zeroed Module1.CardSize buffer at the offsets in the layout comment and pass it
 * to WriteCard, which maps the result to I100 or E10 plus the code. Hotel address and validity
 * times are kept in fields, so SetHotelAddress and SetDateTimeMode2 must be called before
 * EncryptCard or CommonKeyCard use them.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Globalization;
using System.Drawing;
using System.Windows.Forms;

namespace cppControlLib1
{
	public class cppControlLib1Control : UserControl
	{
		private Button button1;

		private Container components;

		private string hotelAddress;

		private string beginTime;

		private string endTime;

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
			if (components != null)
			{
				components.Dispose();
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
			this.button1.Click += new EventHandler(button1_Click);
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
			// ShowDialog blocks until the dialog's close button is pressed, and the card is read
			// while CardRead is being constructed.
			new CardRead().ShowDialog();
		}

		public unsafe string ClearRecordsAll(int chipNo)
		{
			int chip = chipNo;
			if (Module1.InitCOM(Module1.ComNumber) != 0)
			{
				return "HATA";
			}
			// Chip numbers 0, 1 and 2 map to 4, 5 and 6; any other value is passed to ClearRecords
			// unchanged.
			switch (chipNo)
			{
				case 0:
					chip = 4;
					break;
				case 1:
					chip = 5;
					break;
				case 2:
					chip = 6;
					break;
			}
			if (Module1.ClearRecords(chip) == 0)
			{
				return "OK";
			}
			// The port handle is closed only on this failure path and is left open after success.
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

		public void SetHotelAddress(string address)
		{
			hotelAddress = address;
		}

		public void SetDateTimeMode2(string begin, string end)
		{
			beginTime = begin;
			endTime = end;
		}

		public string DecryptCard()
		{
			// Writes an all-zero buffer whose type byte matches neither 1 nor 2, so CardRead lists
			// it as blank.
			return WriteCard(new byte[Module1.CardSize]);
		}

		public string EncryptCard()
		{
			byte[] card = new byte[Module1.CardSize];
			PutNumber(card, 4, Convert.ToInt32(hotelAddress), 2);
			return WriteCard(card);
		}

		// Kart: 0 tür (1 misafir, 2 işlem kartı), 1-3 kart no, 4-5 otel adresi, 6 bina, 7 kat, 8 oda, 9-11 şifre, 12 açma modu/şifre modu/şifre seviyesi,
		// 13 kapı, 14-19 başlangıç ve 20-25 bitiş (yy MM dd HH mm ss), 26 adres aralığı, 27 enerji süresi
		public string CommonKeyCard(string cardNo, int addressRange, string door, string room, string floor, string building, int openMode, string password, int cipherMode, int cipherLevel, bool powerLimit, string powerTime)
		{
			byte[] card = new byte[Module1.CardSize];
			card[0] = 1;
			PutNumber(card, 1, Convert.ToInt32(cardNo), 3);
			PutNumber(card, 4, Convert.ToInt32(hotelAddress), 2);
			card[6] = Convert.ToByte(building);
			card[7] = Convert.ToByte(floor);
			card[8] = Convert.ToByte(room);
			PutNumber(card, 9, int.Parse(password, NumberStyles.HexNumber), 3);
			// No masking is applied, so openMode must fit 0-7 and cipherMode and cipherLevel must
			// each fit 0-3; for example 5, 1, 2 packs to 0xA6.
			card[12] = (byte)((openMode << 5) | (cipherMode << 2) | cipherLevel);
			card[13] = Convert.ToByte(door);
			// Each time string must split on -, space and : into at least six numbers of 0-255
			// with a two-digit year, such as 24-05-07 13:30:00, and a null time throws here.
			string[] begin = beginTime.Split('-', ' ', ':');
			string[] end = endTime.Split('-', ' ', ':');
			for (int i = 0; i < 6; i++)
			{
				card[14 + i] = Convert.ToByte(begin[i]);
				card[20 + i] = Convert.ToByte(end[i]);
			}
			card[26] = (byte)addressRange;
			card[27] = (byte)(powerLimit ? Convert.ToByte(powerTime) : 0);
			return WriteCard(card);
		}

		public string GetCardNo(ArrayList cardData)
		{
			byte[] card = new byte[Module1.CardSize];
			int result = Module1.ReadCard(card);
			if (result != 0)
			{
				// On failure cardData is left unchanged, so code 2 yields E102.
				return "E10" + result;
			}
			cardData.AddRange(card);
			return ((card[1] << 16) | (card[2] << 8) | card[3]).ToString();
		}

		private static string WriteCard(byte[] card)
		{
			int result = Module1.WriteCard(card);
			return (result == 0) ? "I100" : ("E10" + result);
		}

		private static void PutNumber(byte[] card, int index, int value, int length)
		{
			// Writes big-endian from the last byte back, so 0x012345 with length 3 at index 1
			// gives 01 23 45, and any higher bytes are dropped.
			for (int i = length - 1; i >= 0; i--)
			{
				card[index + i] = (byte)value;
				value >>= 8;
			}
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
