using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO.Ports;
using System.Text;

namespace VPrintServer
{
	#region DatecsPrinter

	/// <summary>Драйвер фискального регистратора Datecs (протокол FP-550) на COM-порту</summary>
	public class DatecsPrinter
	{
		/// <summary>Ширина строки чека в символах</summary>
		public const int LineLength = 24;

		#region Типы DatecsPrinter

		/// <summary>Биты статуса: номер байта * 8 + номер бита</summary>
		[Flags]
		public enum Status : long
		{
			None = 0,
			SYNTAX_ERROR = 1L << 0,
			INVALID_CMD = 1L << 1,
			INVALID_TIME = 1L << 2,
			PRINT_ERROR = 1L << 4,
			COMMON_ERROR = 1L << 5,
			SUM_OVERFLOW = 1L << 8,
			CMD_NOT_ALLOWED = 1L << 9,
			PAPER_OUT = 1L << 16,
			FISCAL_OPEN = 1L << 19,
			NONFISCAL_OPEN = 1L << 21,
			F_WRITE_ERROR = 1L << 32,
			F_FULL = 1L << 36,
			F_FISCALIZED = 1L << 43,
			TIMEOUT_ERROR = 1L << 48
		}

		public class CashInfo
		{
			public double BalanceEnd;
		}
		#endregion
		#region Методы DatecsPrinter

		public DatecsPrinter(int comPort)
		{
			_port = new SerialPort("COM" + comPort, 9600, Parity.None, 8, StopBits.One);
			_port.ReadTimeout = 500;
			_port.Open();
		}

		public string State()
		{
			return GetStatus().ToString();
		}

		public void OpenCheck(int operatorNumber)
		{
			Command(48, operatorNumber + ",0000,1");
		}

		public void OpenRepaymentCheck(int operatorNumber)
		{
			Command(85, operatorNumber + ",0000,1");
		}

		public int SaleArticle(bool isNds, double price, double quantity, string code, string name, double discount)
		{
			string data = name + "\n" + code + "\t" + (isNds ? "А" : "Б") + Amount(price) + "*" +
				quantity.ToString("0.000", CultureInfo.InvariantCulture) + (discount != 0 ? ";" + Amount(discount) : "");
			Send(49, data);
			return HasError() ? -1 : 0;
		}

		public int CloseCheck(double paid, double discount, decimal controlSum, bool card)
		{
			string[] subtotal = Send(51, "0,0").Split(',');
			if (HasError() || decimal.Round(decimal.Parse(subtotal[0], CultureInfo.InvariantCulture), 2) !=
				decimal.Round(controlSum + (decimal)discount, 2))
				return -1;
			string paidCode = Send(53, "\t" + (card ? "D" : "P") + Amount(paid)).Split(',')[0];
			if (HasError() || paidCode == "F" || paidCode == "E" || paidCode == "I")
				return -1;
			string[] numbers = Send(56, "").Split(',');
			return HasError() ? -1 : int.Parse(numbers[1]);
		}

		public void CancelCheck(string text)
		{
			for (int i = 0; i < text.Length; i += LineLength)
				Send(54, text.Substring(i, Math.Min(LineLength, text.Length - i)));
			Send(57, "");
		}

		/// <summary>Аннулирует оставленный открытым фискальный чек и закрывает порт</summary>
		public void Close()
		{
			try
			{
				if ((GetStatus() & Status.FISCAL_OPEN) != 0)
					Send(57, "");
			}
			finally
			{
				_port.Close();
			}
		}

		public void XReport()
		{
			Command(69, "2");
		}

		public void ZReport()
		{
			Command(69, "0");
		}

		/// <summary>Служебное внесение</summary>
		public void WasApplied(double sum)
		{
			Command(70, "+" + Amount(sum));
		}

		/// <summary>Служебное изъятие</summary>
		public void OfExpend(double sum)
		{
			Command(70, "-" + Amount(sum));
		}

		public CashInfo printerCashInfo
		{
			get
			{
				string[] answer = Command(70, "").Split(',');
				return new CashInfo { BalanceEnd = double.Parse(answer[1], CultureInfo.InvariantCulture) };
			}
		}

		public void ArticulesReport()
		{
			Command(111, "0");
		}

		public void PeriodicReport(string from, string to)
		{
			Command(79, from + "," + to);
		}

		public void SetHeaderNFooter(string text, int option)
		{
			Command(43, (char)option + text);
		}

		public void SetPaperCutMode(bool on)
		{
			SetHeaderNFooter(on ? "1" : "0", 67);
		}

		public void OpenNonfiscalCheck()
		{
			Command(38, "");
		}

		public void PrintNonfiscalTextOnCheck(string text)
		{
			Command(42, text);
		}

		public void CloseNonfiscalCheck()
		{
			Command(39, "");
		}

		public void Cut()
		{
			Command(45, "");
		}
		#endregion
		#region Приватные методы DatecsPrinter

		private static string Amount(double sum)
		{
			return sum.ToString("0.00", CultureInfo.InvariantCulture);
		}

		private bool HasError()
		{
			return (_status & Status.COMMON_ERROR) != 0;
		}

		private Status GetStatus()
		{
			try
			{
				Send(74, "");
				return _status;
			}
			catch (TimeoutException)
			{
				return Status.TIMEOUT_ERROR;
			}
		}

		/// <summary>Команда, ответ с ошибкой которой прерывает операцию</summary>
		private string Command(byte command, string data)
		{
			string answer = Send(command, data);
			if (HasError())
				throw new InvalidOperationException("Фискальный регистратор отклонил команду " + command + ": " + _status);
			return answer;
		}

		/// <summary>Отправляет кадр 01 LEN SEQ CMD DATA 05 BCC 03 и возвращает данные ответа</summary>
		private string Send(byte command, string data)
		{
			byte[] body = Cp1251.GetBytes(data);
			_sequence = _sequence >= 0x7F ? 0x20 : _sequence + 1;
			List<byte> frame = new List<byte> { 0x01, (byte)(0x20 + 4 + body.Length), (byte)_sequence, command };
			frame.AddRange(body);
			frame.Add(0x05);
			frame.AddRange(Bcc(frame.ToArray(), 1, frame.Count - 1));
			frame.Add(0x03);
			try
			{
				for (int attempt = 0; attempt < 3; attempt++)
				{
					_port.DiscardInBuffer();
					_port.Write(frame.ToArray(), 0, frame.Count);
					int first;
					do first = _port.ReadByte(); while (first == 0x16); // SYN: регистратор занят
					if (first != 0x01) continue;                         // NAK: повтор с тем же SEQ
					int length = _port.ReadByte();
					byte[] answer = new byte[length - 0x20 + 5]; // от LEN до 03
					answer[0] = (byte)length;
					for (int i = 1; i < answer.Length; i++)
						answer[i] = (byte)_port.ReadByte();
					int dataLength = answer.Length - 16;
					if (answer[1] != _sequence || Encoding.ASCII.GetString(Bcc(answer, 0, answer.Length - 5)) !=
						Encoding.ASCII.GetString(answer, answer.Length - 5, 4))
						continue;
					_status = Status.None;
					for (int i = 0; i < 6; i++)
						_status |= (Status)((long)(answer[4 + dataLength + i] & 0x7F) << (8 * i));
					_status &= KnownStatus;
					return Cp1251.GetString(answer, 3, dataLength);
				}
			}
			catch (TimeoutException)
			{
			}
			throw new TimeoutException("Фискальный регистратор на порту " + _port.PortName + " не отвечает.");
		}

		/// <summary>Контрольная сумма: сумма байтов, 4 полубайта + 30h, старший первым</summary>
		private static byte[] Bcc(byte[] bytes, int start, int count)
		{
			int sum = 0;
			for (int i = start; i < start + count; i++)
				sum += bytes[i];
			return new[] { (byte)(0x30 + (sum >> 12 & 0xF)), (byte)(0x30 + (sum >> 8 & 0xF)), (byte)(0x30 + (sum >> 4 & 0xF)), (byte)(0x30 + (sum & 0xF)) };
		}
		#endregion
		#region Private поля DatecsPrinter

		private const Status KnownStatus = Status.SYNTAX_ERROR | Status.INVALID_CMD | Status.INVALID_TIME | Status.PRINT_ERROR |
			Status.COMMON_ERROR | Status.SUM_OVERFLOW | Status.CMD_NOT_ALLOWED | Status.PAPER_OUT | Status.FISCAL_OPEN |
			Status.NONFISCAL_OPEN | Status.F_WRITE_ERROR | Status.F_FULL | Status.F_FISCALIZED;
		private static readonly Encoding Cp1251 = Encoding.GetEncoding(1251);
		private readonly SerialPort _port;
		private int _sequence = 0x1F;
		private Status _status;
		#endregion
	}
	#endregion
}
