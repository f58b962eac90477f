/*
 * Prints a stored HTML string through a WinForms WebBrowser. PrintHtmlPage creates the browser and
 * starts navigation to a local address. Only when that page finishes loading does PrintDocument
 * replace the document with the stored HTML, print it and dispose the browser.
 */
using System;
using System.Windows.Forms;

namespace VPrintServer
{
		#region CodeHtmlPrinter
		
		public class CodeHtmlPrinter
		{
		#region Методы CodeHtmlPrinter
	
		public CodeHtmlPrinter(string receivedHtmlcode)
		{
			_htmlcode = receivedHtmlcode;
		}
		
		public void PrintHtmlPage()
		{
			WebBrowser wb;
			try
			{
				wb = new WebBrowser();
				wb.DocumentCompleted += PrintDocument;
				// Setting Url starts navigation, and the DocumentCompleted handler attached on the
				// line above does the printing later.
				wb.Url = new Uri("http://127.0.0.1");
			}
			catch (Exception e)
			{
				AutPrint.WriteToLog("Ошибка при получении html-контента для печати. " + e.Message);
			}
		}
		#endregion
		#region Приватные методы CodeHtmlPrinter
		
		private void PrintDocument(object sender, WebBrowserDocumentCompletedEventArgs e)
		{
			try
			{
				((WebBrowser)sender).Document.Write(_htmlcode);
				((WebBrowser)sender).Print();
				((WebBrowser)sender).Dispose();
			}
			catch (Exception catchedException)
			{
				AutPrint.WriteToLog("Ошибка при печати html-контента. " + catchedException.Message);
				((WebBrowser)sender).Dispose();
			}
		}
		#endregion
		#region Private поля CodeHtmlPrinter
		
		private readonly string _htmlcode;
		#endregion
		}
		#endregion
}
