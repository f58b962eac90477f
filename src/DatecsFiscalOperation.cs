/*
 * Parses a command string and drives a Datecs fiscal printer through sales, returns, cash
 * movements, reports, state checks, free text and paper cuts. Execute splits the string into
 * records on "~" and reads each record's first ";" field as an operation code. Records are handled
 * in order, with a fresh DatecsPrinter opened on the configured COM port for each one and closed
 * before moving on. Execute stops at the first failing record and returns false, and records
 * already handled stay printed. ErrorString exposes the printer state captured on some of those
 * paths.
 */
using System;
using System.Globalization;

namespace VPrintServer
{
		#region DatecsFiscalOperation
		
		public class DatecsFiscalOperation
		{	
		#region Методы DatecsFiscalOperation

		/// <summary>
		/// Keeps the raw string for Execute and logs it on receipt. Nothing is parsed here, so
		/// malformed input only surfaces in Execute.
		/// </summary>
		public DatecsFiscalOperation(string receivedFiscalString)
		{
			_receivedString = receivedFiscalString;
			AutPrint.WriteToLog("Получена строка для печати на фискальный регистратор: " + receivedFiscalString);
		}
		
		public bool Execute()
		{
			DatecsPrinter datecsPrinter;
			
			// An empty input yields one empty record whose code "" falls to the default branch, so
			// Execute returns false.
			string[] _records = _receivedString.Split(new[] { "~" }, StringSplitOptions.None);
			for (int recordIndex = 0; recordIndex < _records.Length; recordIndex++)
			{
				string[] _record = _records[recordIndex].Split(new[] { ";" }, StringSplitOptions.None);
				switch (_record[0])
				{
					case "0":
					case "12":
						// Code 12 differs from code 0 only by the card flag passed to CloseCheck.
						bool isCardSale = _record[0].Equals("12");
						// Without this trim, the split below would yield an empty last position
						// whose field lookups throw, and that cancels the whole check.
						if (_records[recordIndex].EndsWith("|"))
						{
							_records[recordIndex] = _records[recordIndex].Substring(0, _records[recordIndex].Length - 1);
						}
						// Positions come from splitting the whole record, so the first position
						// still begins with the operation code. Field 0 of every position is
						// ignored, and fields 1 to 5 are price, quantity, the two SaleArticle text
						// arguments and discount. For example, "0;10;2;A;B;-5|0;3;1;C;D;0|" gives
						// two positions.
						string[] _positionSale = _records[recordIndex].Split(new[] { "|" }, StringSplitOptions.None);
						double toPay = 0;
						// The constructor, int.Parse of the port and OpenCheck sit outside any
						// try, so their exceptions leave Execute instead of returning false.
						datecsPrinter = new DatecsPrinter(int.Parse(AutPrint.VprintConfig.FiscalComPort));
						// Открываем чек продажи
						datecsPrinter.OpenCheck(1);
						double[] positionCost = new double[_positionSale.Length];
						for (int i = 0; i < _positionSale.Length; i++)
						{
							string[] _salePosition = _positionSale[i].Split(new[] { ";" }, StringSplitOptions.None);
							try
							{
								// Цена ( 7 десятичных знаков ) 
								double price = double.Parse(_salePosition[1].Replace(',', '.'), CultureInfo.InvariantCulture);
								// Количество ( 3 десятичных знака ) 
								double quantity = double.Parse(_salePosition[2].Replace(',', '.'), CultureInfo.InvariantCulture);
								// Скидка на позицию
								double discount = double.Parse(_salePosition[5].Replace(',', '.'), CultureInfo.InvariantCulture);
								// Стоимость позиции продажи
								double positionCostWithoutDiscount = price * quantity;
								// The discount is added to price times quantity, so a reduction
								// arrives as a negative number. Price 10, quantity 1 and discount
								// -10 sum to 0, which cancels the check before the article is
								// sent.
								if (positionCostWithoutDiscount + discount <= 0)
								{
									_errorString = datecsPrinter.State();
									datecsPrinter.CancelCheck("Ошибка.Скидка больше,    чем цена к оплате.");
									AutPrint.WriteToLog("Ошибка. Полученное значение скидки превышает цену по позиции продажи.");
									datecsPrinter.Close();
									return false;
								}
								// A negative SaleArticle result counts as a printer error. State
								// is read before CancelCheck, so ErrorString holds the state at
								// the moment of failure.
								if (datecsPrinter.SaleArticle(true, price, quantity, _salePosition[3], _salePosition[4], discount) < 0)
								{
									_errorString = datecsPrinter.State();
									datecsPrinter.CancelCheck("ОПЕРАЦИЯ ПО ПРОДАЖЕ     БУДЕТ ОТМЕНЕНА. " + _errorString);
									AutPrint.WriteToLog("Ошибка при операции продажи. " + _errorString);
									datecsPrinter.Close();
									return false;
								}
								// The stored cost includes the discount and is not rounded. In the
								// example above the positions cost 15 and 3, so the total becomes
								// 18.
								positionCost[i] = positionCostWithoutDiscount + discount;
							}
							catch (Exception e)
							{
								// Parse errors, missing fields and printer exceptions all end here
								// and cancel the open check.
								_errorString = datecsPrinter.State();
								datecsPrinter.CancelCheck(e.Message + ". ОПЕРАЦИЯ ПО ПРОДАЖЕ     БУДЕТ ОТМЕНЕНА.");
								AutPrint.WriteToLog("Ошибка при операции продажи " + e.Message);
								datecsPrinter.Close();
								return false;
							}
						}
						for (int i = 0; i < positionCost.Length; i++)
						{
							toPay += positionCost[i];
						}
						try
						{
							// The same total is passed both as a double and as a decimal, together
							// with the card flag.
							if (datecsPrinter.CloseCheck(toPay, 0.00, (decimal)toPay, isCardSale) < 0)
							{
								_errorString = datecsPrinter.State();
								datecsPrinter.CancelCheck("ОПЕРАЦИЯ ПО ПРОДАЖЕ БУДЕТ ОТМЕНЕНА. " + _errorString);
								AutPrint.WriteToLog("Ошибка при закрытии чека продажи. " + _errorString);
								datecsPrinter.Close();
								return false;
							}
						}
						catch (Exception e)
						{
							// This path does not read State, so ErrorString keeps its earlier
							// value.
							datecsPrinter.CancelCheck(e.Message + ". ОПЕРАЦИЯ ПО ЗАКРЫТИЮ ЧЕКА ПРОДАЖИ БУДЕТ ОТМЕНЕНА.");
							AutPrint.WriteToLog("Ошибка при операции закрытия фискального чека. " + e.Message);
							datecsPrinter.Close();
							return false;
						}
						datecsPrinter.Close();
						break;
					case "1":
						// Code 1 opens a check and sends one article from fields 1 to 4 with no
						// discount. Only an exception cancels the check here.
						datecsPrinter = new DatecsPrinter(int.Parse(AutPrint.VprintConfig.FiscalComPort));
						// Открываем чек продажи
						datecsPrinter.OpenCheck(1);
						try
						{
							// Цена ( 7 десятичных знаков ) 
							double price = double.Parse(_record[1].Replace(',', '.'), CultureInfo.InvariantCulture);
							// Количество ( 3 десятичных знака ) 
							double quantity = double.Parse(_record[2].Replace(',', '.'), CultureInfo.InvariantCulture);
							datecsPrinter.SaleArticle(true, price, quantity, _record[3], _record[4], 0);
						}
						catch (Exception e)
						{
							AutPrint.WriteToLog("Ошибка при печати нефискального чека. " + e.Message);
							datecsPrinter.CancelCheck("ОШИБКА. " + e.Message);
							datecsPrinter.Close();
							return false;
						}
						datecsPrinter.Close();
						break;
					case "2":
						datecsPrinter = new DatecsPrinter(int.Parse(AutPrint.VprintConfig.FiscalComPort));
						try
						{
							datecsPrinter.XReport();
						}
						catch (Exception e)
						{
							AutPrint.WriteToLog("Ошибка при печати X-отчета. " + e.Message);
							datecsPrinter.Close();
							return false;
						}
						datecsPrinter.Close();
						break;
					case "3":
						datecsPrinter = new DatecsPrinter(int.Parse(AutPrint.VprintConfig.FiscalComPort));
						try
						{
							// The amount withdrawn is read from printerCashInfo.BalanceEnd before
							// the Z report is printed.
							datecsPrinter.OfExpend(datecsPrinter.printerCashInfo.BalanceEnd);
							datecsPrinter.ZReport();
							datecsPrinter.Close();
						}
						catch (Exception e)
						{
							AutPrint.WriteToLog("Ошибка при печати Z-отчета и инкассации при этом. " + e.Message);
							datecsPrinter.Close();
							return false;
						}
						break;
					case "4":
						datecsPrinter = new DatecsPrinter(int.Parse(AutPrint.VprintConfig.FiscalComPort));
						try
						{
							// Сумма ( 2 десятичных знака ) 
							double v_sum = double.Parse(_record[1].Replace(',', '.'), CultureInfo.InvariantCulture);
							datecsPrinter.WasApplied(v_sum);
							datecsPrinter.Close();
						}
						catch (Exception e)
						{
							AutPrint.WriteToLog("Ошибка в процессе выполнения служебного внесения. " + e.Message);
							datecsPrinter.Close();
							return false;
						}
						break;
					case "5":
						datecsPrinter = new DatecsPrinter(int.Parse(AutPrint.VprintConfig.FiscalComPort));
						try
						{
							// Сумма ( 2 десятичных знака ) 
							double v_sum = double.Parse(_record[1].Replace(',', '.'), CultureInfo.InvariantCulture);
							// Uses the same amount format as code 4, but passes it to OfExpend
							// instead of WasApplied.
							datecsPrinter.OfExpend(v_sum);

						}
						catch (Exception e)
						{
							AutPrint.WriteToLog("Ошибка в процессе служебного изъятия. " + e.Message);
							datecsPrinter.Close();
							return false;
						}
						datecsPrinter.Close();
						break;
					case "6":
					case "13":
						// The return path mirrors the sale path, but it opens a repayment check,
						// ignores field 5 and always sends a zero discount.
						bool isCardReturn = _record[0].Equals("13");
						if (_records[recordIndex].EndsWith("|"))
						{
							_records[recordIndex] = _records[recordIndex].Substring(0, _records[recordIndex].Length - 1);
						}
						string[] _positionReturnProducts = _records[recordIndex].Split(new[] { "|" }, StringSplitOptions.None);
						double toPayReturn = 0;
						datecsPrinter = new DatecsPrinter(int.Parse(AutPrint.VprintConfig.FiscalComPort));
						// Открываем чек возрата						
						datecsPrinter.OpenRepaymentCheck(1);
						decimal[] positionCostReturn = new decimal[_positionReturnProducts.Length];
						for (int i = 0; i < _positionReturnProducts.Length; i++)
						{
							string[] _returnProduct = _positionReturnProducts[i].Split(new[] { ";" }, StringSplitOptions.None);

							try
							{
								// Цена ( 7 десятичных знаков ) 
								double price = double.Parse(_returnProduct[1].Replace(',', '.'), CultureInfo.InvariantCulture);
							       // Количество ( 3 десятичных знака ) 
							       double quantity = double.Parse(_returnProduct[2].Replace(',', '.'), CultureInfo.InvariantCulture);
							       if (datecsPrinter.SaleArticle(true, price, quantity, _returnProduct[3], _returnProduct[4], 0) < 0)
							       {
								       _errorString = datecsPrinter.State();
								       datecsPrinter.CancelCheck("ОПЕРАЦИЯ ПО ВОЗВРАТУ БУДЕТ ОТМЕНЕНА. " + _errorString);
								       AutPrint.WriteToLog("Ошибка при операции возврата. " + _errorString);
								       datecsPrinter.Close();
								       return false;
							       }
							       // Each return cost goes through decimal and is rounded to two
							       // places. Price 2.5 and quantity 0.333 give 0.8325, which is
							       // stored as 0.83.
							       positionCostReturn[i] = decimal.Round((decimal)quantity * (decimal)price, 2);
						       }
						       catch (Exception e)
						       {
							       _errorString = datecsPrinter.State();
							       datecsPrinter.CancelCheck(e.Message + ". ОПЕРАЦИЯ ПО ВОЗВРАТУ БУДЕТ ОТМЕНЕНА.");
							       AutPrint.WriteToLog("Ошибка при операции возврата " + e.Message);
							       datecsPrinter.Close();
							       return false;
						       }
						}
						for (int i = 0; i < positionCostReturn.Length; i++)
						{
							// The rounded costs are summed back as a double for CloseCheck.
							toPayReturn += (double)positionCostReturn[i];
						}
						try
						{
							if (datecsPrinter.CloseCheck(toPayReturn, 0.00, (decimal)toPayReturn, isCardReturn) < 0)
							{
								_errorString = datecsPrinter.State();
								datecsPrinter.CancelCheck("ОПЕРАЦИЯ ПО ВОЗВРАТУ БУДЕТ ОТМЕНЕНА. " + _errorString);
								AutPrint.WriteToLog("Ошибка при закрытии чека возврата. " + _errorString);
								datecsPrinter.Close();
								return false;
							}
						}
						catch (Exception e)
						{
							datecsPrinter.CancelCheck(e.Message + ". ОПЕРАЦИЯ ПО ЗАКРЫТИЮ ЧЕКА ВОЗВРАТА БУДЕТ ОТМЕНЕНА.");
							AutPrint.WriteToLog("Ошибка при операции закрытия возвратного чека. " + e.Message);
							datecsPrinter.Close();
							return false;
						}
						datecsPrinter.Close();
						break;
					case "7":
						datecsPrinter = new DatecsPrinter(int.Parse(AutPrint.VprintConfig.FiscalComPort));
						try
						{
							datecsPrinter.ArticulesReport();
						}
						catch (Exception e)
						{
							AutPrint.WriteToLog("Ошибка в процессе печати отчета реализованных товаров. " + e.Message);
							datecsPrinter.Close();
							return false;
						}
						datecsPrinter.Close();
						break;
					case "8":
						datecsPrinter = new DatecsPrinter(int.Parse(AutPrint.VprintConfig.FiscalComPort));
						try
						{
							// Fields 1 and 2 are passed unchanged as strings. The log message
							// treats them as the start and end of the period.
							datecsPrinter.PeriodicReport(_record[1], _record[2]);
						}
						catch (Exception e)
						{
							datecsPrinter.Close();
							AutPrint.WriteToLog("Ошибка в процессе печати периодического отчета c " + _record[1] + " по " + _record[2] + ". " + e.Message);
							return false;
						}
						datecsPrinter.Close();
						break;
					case "9":
						datecsPrinter = new DatecsPrinter(int.Parse(AutPrint.VprintConfig.FiscalComPort));
						// "None" and "F_FISCALIZED" count as usable states and let processing move
						// on to the next record. Any other state is kept in ErrorString and stops
						// Execute with false. State is queried up to three times here.
						if (datecsPrinter.State() == "None" || datecsPrinter.State() == "F_FISCALIZED")
						{
							_errorString = datecsPrinter.State();
							datecsPrinter.Close();
							continue;
						}
						else
						{
							_errorString = datecsPrinter.State();
							datecsPrinter.Close();
							return false;
						}
					case "10":
						datecsPrinter = new DatecsPrinter(int.Parse(AutPrint.VprintConfig.FiscalComPort));
						// Paper cut mode is switched off while the text prints. It is switched
						// back on after the non-fiscal check closes, or in the catch on failure.
						datecsPrinter.SetPaperCutMode(false);
						try
						{
							// Field 1 is cut into chunks of DatecsPrinter.LineLength characters,
							// with the last chunk shorter. For a line length L, a text of 2L+5
							// characters prints as lines of L, L and 5. Empty text opens and
							// closes the non-fiscal check with no lines.
							string str = _record[1];
							var strings = new System.Collections.Generic.List<string>();
							for (var i = 0; i < str.Length; i += DatecsPrinter.LineLength)
							{
								strings.Add(str.Substring(i, Math.Min(str.Length - i, DatecsPrinter.LineLength)));
							}
							datecsPrinter.OpenNonfiscalCheck();
							for (var i = 0; i < strings.Count; i++)
							{
								datecsPrinter.PrintNonfiscalTextOnCheck(strings[i]);
							}
							datecsPrinter.CloseNonfiscalCheck();
							datecsPrinter.SetPaperCutMode(true);
							datecsPrinter.Close();

						}
						catch (Exception e)
						{
							_errorString = datecsPrinter.State();
							AutPrint.WriteToLog("Ошибка при печати произвольного текста. " + e.Message);
							datecsPrinter.CancelCheck("ОШИБКА! " + e.Message);
							datecsPrinter.SetPaperCutMode(true);
							datecsPrinter.Close();
							return false;
						}
						break;
					case "11":
						datecsPrinter = new DatecsPrinter(int.Parse(AutPrint.VprintConfig.FiscalComPort));
						try
						{
							// There is no catch, so an exception from Cut leaves Execute after the
							// finally block closes the printer.
							datecsPrinter.Cut();
						}
						finally
						{
							datecsPrinter.Close();
						}
						break;
					default:
						// Unknown codes log the whole received string, not just the record that
						// failed.
						AutPrint.WriteToLog("Получен неверный id пакета данных при печати на фискальный регистратор. Печать " +
						"не произведена. Полученная строка: " + _receivedString);
						return false;
				}
			}
			// Reached only when every record succeeded, including any state check that passed.
			return true;
		}
		#endregion
		#region Приватные переменные DatecsFiscalOperation
		
		private string _receivedString;
		private string _errorString;

		/// <summary>
		/// Set from the printer state in the sale, return, state-check and free-text paths. A
		/// passing state check also writes it, and other failures leave the last value in place.
		/// </summary>
		public string ErrorString {
			get { return _errorString; }
		}
		#endregion
	}
	#endregion
}
