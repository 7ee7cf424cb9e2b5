// Stand-in for Module1, the native layer of the card encoder on the serial (COM) port: a device that
// cannot be had here. The encoder answers only on the COM port whose number is in the environment
// variable ENCODER_COM; the card lying on it is the file named in ENCODER_CARD (no file: no card).
using System;
using System.IO;

namespace cppControlLib1
{
	internal static unsafe class Module1
	{
		public const int CardSize = 28;

		public static int ComNumber;

		public static uint Baudrate;

		public static void* hComm;

		private static bool Answers(int comNo)
		{
			return comNo.ToString() == Environment.GetEnvironmentVariable("ENCODER_COM");
		}

		public static int ResetSlaveNode()
		{
			return Answers(ComNumber) ? 0 : 1;
		}

		public static int InitCOM(int comNo)
		{
			if (!Answers(comNo))
			{
				return 1;
			}
			hComm = (void*)comNo;
			return 0;
		}

		public static int CloseHandle(void* handle)
		{
			hComm = null;
			return 1;
		}

		public static int ClearRecords(int chip)
		{
			return (hComm != null && chip >= 4 && chip <= 6) ? 0 : 1;
		}

		// 0: done, 1: the encoder does not answer, 2: no card on the encoder
		public static int ReadCard(byte[] data)
		{
			string file = Environment.GetEnvironmentVariable("ENCODER_CARD");
			if (!Answers(ComNumber))
			{
				return 1;
			}
			if (file == null || !File.Exists(file))
			{
				return 2;
			}
			byte[] card = File.ReadAllBytes(file);
			Array.Copy(card, data, Math.Min(card.Length, data.Length));
			return 0;
		}

		public static int WriteCard(byte[] data)
		{
			int result = ReadCard(new byte[CardSize]);
			if (result == 0)
			{
				File.WriteAllBytes(Environment.GetEnvironmentVariable("ENCODER_CARD"), data);
			}
			return result;
		}
	}
}
