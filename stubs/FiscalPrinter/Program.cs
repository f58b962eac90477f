// Stand-in for the Datecs fiscal printer (a device, not rebuilt): answers the protocol's frames on its
// standard input/output, keeps only the state its answers need and appends each printout to the
// journal file given as its argument (the paper). Start it on a COM link with socat, see README.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;

static class FiscalPrinter
{
	static readonly Encoding Cp1251 = Encoding.GetEncoding(1251);
	static readonly CultureInfo Invariant = CultureInfo.InvariantCulture;
	static string _journal;
	static char _open = ' '; // ' ' нет чека, 'F' продажа, 'R' возврат, 'N' нефискальный
	static decimal _subtotal, _paid, _paidCash, _cash, _serviceIn, _serviceOut;
	static int _allNumber, _fiscalNumber;
	static bool _cut = true;
	static readonly List<string> _positions = new List<string>(), _sold = new List<string>();

	static void Main(string[] args)
	{
		_journal = args[0];
		Stream input = Console.OpenStandardInput(), output = Console.OpenStandardOutput();
		for (int first = input.ReadByte(); first >= 0; first = input.ReadByte())
		{
			if (first != 0x01) continue;
			int length = input.ReadByte();
			byte[] frame = new byte[length - 0x20 + 5]; // от LEN до 03
			frame[0] = (byte)length;
			for (int i = 1; i < frame.Length; i++) frame[i] = (byte)input.ReadByte();
			if (Encoding.ASCII.GetString(Bcc(frame, frame.Length - 5)) != Encoding.ASCII.GetString(frame, frame.Length - 5, 4))
			{
				output.WriteByte(0x15); // NAK
				continue;
			}
			byte[] status = { 0x80, 0x80, 0x80, 0x80, 0x80, 0x88 }; // S5.3: фискализирован
			string data;
			try { data = Execute(frame[2], Cp1251.GetString(frame, 3, frame.Length - 9), status); }
			catch (FormatException) { data = ""; status[0] |= 0x21; } // SYNTAX_ERROR
			if (_open != ' ') status[2] |= (byte)(_open == 'N' ? 0x20 : 0x08);
			List<byte> answer = new List<byte> { (byte)(0x20 + 11 + Cp1251.GetByteCount(data)), frame[1], frame[2] };
			answer.AddRange(Cp1251.GetBytes(data));
			answer.Add(0x04);
			answer.AddRange(status);
			answer.Add(0x05);
			answer.AddRange(Bcc(answer.ToArray(), answer.Count));
			answer.Add(0x03);
			answer.Insert(0, 0x01);
			output.Write(answer.ToArray(), 0, answer.Count);
			output.Flush();
		}
	}

	static string Execute(byte command, string data, byte[] status)
	{
		bool receipt = _open == 'F' || _open == 'R';
		switch (command)
		{
			case 74:
				return "";
			case 48:
			case 85:
				if (_open != ' ') break;
				_open = command == 48 ? 'F' : 'R';
				_subtotal = _paid = _paidCash = 0;
				_positions.Clear();
				Print(_open == 'F' ? "КАССОВЫЙ ЧЕК" : "ЧЕК ВОЗВРАТА", "Оператор " + data.Split(',')[0]);
				return _allNumber + "," + _fiscalNumber;
			case 49:
				Match sale = Regex.Match(data, @"^(.*)\n(.*)\t(.)([-\d.]+)\*([\d.]+)(?:;([-\d.]+))?$");
				if (!sale.Success) throw new FormatException();
				if (!receipt || _paid > 0) break;
				decimal price = Parse(sale.Groups[4].Value), quantity = Parse(sale.Groups[5].Value);
				decimal discount = sale.Groups[6].Success ? Parse(sale.Groups[6].Value) : 0;
				decimal sum = decimal.Round(price * quantity, 2) + discount;
				_subtotal += sum;
				_positions.Add(sale.Groups[1].Value + " " + quantity + " = " + sum);
				Print(sale.Groups[1].Value + " (" + sale.Groups[2].Value + ")", quantity + " x " + price + " = " + sum + " " + sale.Groups[3].Value);
				if (discount != 0) Print("Скидка/надбавка " + discount);
				return "P," + _allNumber;
			case 51:
				if (!receipt) break;
				Print("ПОДЫТОГ " + _subtotal);
				return _subtotal.ToString("0.00", Invariant);
			case 53:
				if (!receipt) break;
				if (data.Length < 3 || data[0] != '\t') throw new FormatException();
				decimal amount = Parse(data.Substring(2));
				_paid += amount;
				if (data[1] == 'P') _paidCash += amount;
				Print((data[1] == 'P' ? "НАЛИЧНЫМИ " : "КАРТОЙ ") + amount);
				return _paid < _subtotal ? "D," + (_subtotal - _paid) : "R," + (_paid - _subtotal);
			case 56:
				if (!receipt || _paid < _subtotal) break;
				_cash += (_open == 'F' ? 1 : -1) * Math.Min(_paidCash, _subtotal);
				if (_open == 'F') _sold.AddRange(_positions);
				_fiscalNumber++;
				CloseReceipt("ИТОГ " + _subtotal, "ФИСКАЛЬНЫЙ ЧЕК № " + _fiscalNumber);
				return _allNumber + "," + _fiscalNumber;
			case 54:
				if (!receipt) break;
				Print(data);
				return "";
			case 57:
				if (!receipt) break;
				CloseReceipt("ЧЕК АННУЛИРОВАН");
				return _allNumber + "," + _fiscalNumber;
			case 69:
				if (_open != ' ') break;
				if (data != "0" && data != "2") throw new FormatException();
				Print(data == "0" ? "Z-ОТЧЕТ" : "X-ОТЧЕТ", "Чеков: " + _fiscalNumber, "Наличность: " + _cash);
				if (data == "0") _sold.Clear();
				return _fiscalNumber.ToString();
			case 70:
				if (_open != ' ') break;
				decimal service = data == "" ? 0 : Parse(data);
				if (_cash + service < 0) break;
				_cash += service;
				if (service > 0) _serviceIn += service;
				if (service < 0) _serviceOut -= service;
				if (data != "") Print((service < 0 ? "СЛУЖЕБНАЯ ВЫДАЧА " : "СЛУЖЕБНОЕ ВНЕСЕНИЕ ") + Math.Abs(service));
				return "P," + _cash.ToString("0.00", Invariant) + "," + _serviceIn + "," + _serviceOut;
			case 111:
				if (_open != ' ') break;
				_sold.Insert(0, "ОТЧЕТ ПО АРТИКУЛАМ");
				Print(_sold.ToArray());
				_sold.RemoveAt(0);
				return "";
			case 79:
				if (_open != ' ') break;
				if (!Regex.IsMatch(data, @"^\d{6},\d{6}$")) throw new FormatException();
				Print("ОТЧЕТ ФП С " + data.Replace(",", " ПО "));
				return "";
			case 43:
				if (_open != ' ') break;
				if (data != "C0" && data != "C1") throw new FormatException();
				_cut = data == "C1";
				Print("АВТООТРЕЗКА " + (_cut ? "ВКЛ" : "ВЫКЛ"));
				return "";
			case 38:
				if (_open != ' ') break;
				_open = 'N';
				Print("НЕФИСКАЛЬНЫЙ ЧЕК");
				return _allNumber.ToString();
			case 42:
				if (_open != 'N') break;
				Print(data);
				return "";
			case 39:
				if (_open != 'N') break;
				CloseReceipt("КОНЕЦ НЕФИСКАЛЬНОГО ЧЕКА");
				return _allNumber.ToString();
			case 45:
				Print("ОТРЕЗКА");
				return "";
			default:
				status[0] |= 0x22; // INVALID_CMD, COMMON_ERROR
				return "";
		}
		status[1] |= 0x02; // CMD_NOT_ALLOWED
		status[0] |= 0x20; // COMMON_ERROR
		return "";
	}

	static void CloseReceipt(params string[] lines)
	{
		_open = ' ';
		_allNumber++;
		Print(lines);
		if (_cut) Print("ОТРЕЗКА");
	}

	static decimal Parse(string text)
	{
		return decimal.Parse(text, NumberStyles.Number, Invariant);
	}

	static void Print(params string[] lines)
	{
		File.AppendAllText(_journal, string.Join("\n", lines) + "\n", new UTF8Encoding(false));
	}

	static byte[] Bcc(byte[] bytes, int count)
	{
		int sum = 0;
		for (int i = 0; i < count; i++) sum += bytes[i];
		return new[] { (byte)(0x30 + (sum >> 12 & 0xF)), (byte)(0x30 + (sum >> 8 & 0xF)), (byte)(0x30 + (sum >> 4 & 0xF)), (byte)(0x30 + (sum & 0xF)) };
	}
}
