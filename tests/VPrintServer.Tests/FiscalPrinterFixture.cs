using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace VPrintServer.Tests
{
    /// <summary>Starts the fiscal printer stand-in on the link COM1 in the test folder; reads its journal back.</summary>
    public class FiscalPrinterFixture : IDisposable
    {
        private readonly Process _socat;

        public FiscalPrinterFixture()
        {
            Environment.CurrentDirectory = AppDomain.CurrentDomain.BaseDirectory;
            File.WriteAllText("journal.txt", "");
            _socat = Process.Start(new ProcessStartInfo("socat",
                "pty,link=COM1,raw,echo=0,ignoreeof \"EXEC:mono FiscalPrinter.exe journal.txt\"") { UseShellExecute = false });
            for (int i = 0; i < 50 && !File.Exists("COM1"); i++) Thread.Sleep(100);
        }

        /// <summary>What the action printed on the stand-in's journal</summary>
        public string Printed(Action action)
        {
            int before = File.ReadAllBytes("journal.txt").Length;
            action();
            byte[] after = File.ReadAllBytes("journal.txt");
            return Encoding.UTF8.GetString(after, before, after.Length - before);
        }

        /// <summary>The cash in the drawer, as the driver reads it</summary>
        public double Cash()
        {
            DatecsPrinter printer = new DatecsPrinter(1);
            double cash = printer.printerCashInfo.BalanceEnd;
            printer.Close();
            return cash;
        }

        public void Dispose()
        {
            _socat.Kill();
        }
    }

    [CollectionDefinition("printer")]
    public class PrinterCollection : ICollectionFixture<FiscalPrinterFixture> { }
}
