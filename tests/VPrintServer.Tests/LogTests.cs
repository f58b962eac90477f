using System.IO;
using Xunit;

namespace VPrintServer.Tests
{
    public class LogTests
    {
        [Fact]
        public void LogGetsCreationLineThenRecordsAndNothingWhenOff()
        {
            VPrintConfig saved = AutPrint.VprintConfig;
            AutPrint.VprintConfig = new VPrintConfig { LogFilePath = Path.GetTempFileName() };
            File.Delete(AutPrint.VprintConfig.LogFilePath);
            try
            {
                AutPrint.WriteToLog("первая");
                AutPrint.WriteToLog("вторая");
                string[] lines = File.ReadAllLines(AutPrint.VprintConfig.LogFilePath);
                Assert.Equal(3, lines.Length);
                Assert.EndsWith(" :: Лог файл создан.", lines[0]);
                Assert.EndsWith(" :: вторая", lines[2]);

                File.Delete(AutPrint.VprintConfig.LogFilePath);
                AutPrint.VprintConfig.EnableLog = false;
                AutPrint.WriteToLog("третья");
                Assert.False(File.Exists(AutPrint.VprintConfig.LogFilePath));
            }
            finally
            {
                AutPrint.VprintConfig = saved;
            }
        }
    }
}
