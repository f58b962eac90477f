/*
 * Runs the server's main window on an STA thread for each test, sends jobs to it over local TCP,
 * and checks the text replies, the printed output and the saved settings. The constructor deletes
 * the settings file and starts the window. Dispose closes the window, joins its thread and deletes
 * the file again, so each test starts without saved settings. Tests reach controls only through
 * Invoke on the window's thread.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using VPrintServer.Printers;
using Xunit;

namespace VPrintServer.Tests
{
    /// <summary>
    /// xUnit runs tests in one collection one at a time, so they never compete for the ports or the
    /// shared fixture.
    /// </summary>
    [Collection("printer")]
    public class ServerTests : IDisposable
    {
        private readonly FiscalPrinterFixture _printer;
        private frmMain _form;
        private Thread _thread;

        public ServerTests(FiscalPrinterFixture printer)
        {
            _printer = printer;
            // A file left by the port-saving test would make the next window listen on 9101
            // instead of 9100.
            File.Delete("VPrintServer.xml");
            Start();
        }

        /// <summary>Runs the main window on its own thread, as Program does, until it has loaded</summary>
        private void Start()
        {
            ManualResetEvent loaded = new ManualResetEvent(false);
            _thread = new Thread(() =>
            {
                _form = new frmMain();
                // The handler is attached before Application.Run, so the Load event cannot fire
                // unseen. The wait below fails the test after 20 seconds.
                _form.Load += (sender, e) => loaded.Set();
                Application.Run(_form);
            });
            // WinForms controls need a single-threaded apartment.
            _thread.SetApartmentState(ApartmentState.STA);
            _thread.Start();
            Assert.True(loaded.WaitOne(20000));
        }

        private void OnForm(Action<Form> action)
        {
            // Invoke blocks until the action finishes and rethrows its exceptions here, so asserts
            // inside it fail the test.
            _form.Invoke(new Action(() => action(_form)));
        }

        private static string Send(string job, int port = 9100)
        {
            using (TcpClient client = new TcpClient("127.0.0.1", port))
            {
                byte[] bytes = Encoding.UTF8.GetBytes(job);
                client.GetStream().Write(bytes, 0, bytes.Length);
                // Closing only the sending side marks the end of the job for the peer. ReadToEnd
                // then returns once the server closes the connection.
                client.Client.Shutdown(SocketShutdown.Send);
                return new StreamReader(client.GetStream(), Encoding.UTF8).ReadToEnd();
            }
        }

        public void Dispose()
        {
            // Closing the window ends Application.Run, which lets Join return.
            OnForm(form => form.Close());
            _thread.Join();
            File.Delete("VPrintServer.xml");
        }

        [Fact]
        public void FiscalJobIsAnsweredAndAFailedJobDoesNotStopTheServer()
        {
            Assert.Equal("OK;F_FISCALIZED\n", Send("9"));
            AutPrint.VprintConfig.FiscalComPort = "7"; // no printer on COM7
            Assert.StartsWith("ERROR;", Send("9"));
            AutPrint.VprintConfig.FiscalComPort = "1";
            // A malformed job gets a bare error reply. The next line checks the server still
            // answers.
            Assert.Equal("ERROR;\n", Send("4;abc"));
            Assert.Equal("OK;F_FISCALIZED\n", Send("9"));
        }

        [Fact]
        public void StopWaitsForTheClientBeingServed()
        {
            ConnectionListener listener = new ConnectionListener(System.Net.IPAddress.Loopback, 9102);
            ManualResetEvent serving = new ManualResetEvent(false);
            bool served = false;
            // The handler signals first and then sleeps, so `served` is true only if Stop waited
            // the 500 ms.
            listener.ClientConnect += (sender, e) => { serving.Set(); Thread.Sleep(500); served = true; };
            listener.Start();
            using (new TcpClient("127.0.0.1", 9102))
            {
                Assert.True(serving.WaitOne(5000));
                listener.Stop();
                Assert.True(served);
            }
        }

        [Fact]
        public void HtmlPageIsPrinted()
        {
            string page = "  <html><body>Счёт № 5</body></html>";
            Directory.CreateDirectory("printed");
            // Taking a listing first ensures only the new file is compared. Single fails if there
            // is none or more than one.
            string[] before = Directory.GetFiles("printed");
            Assert.Equal("OK;\n", Send(page));
            Assert.Equal(page, File.ReadAllText(Directory.GetFiles("printed").Except(before).Single()));
        }

        [Fact]
        public void TestWindowOpenedFromMainWindowSetsCutOption()
        {
            string printed = _printer.Printed(() => OnForm(form =>
            {
                ((Button)form.Controls["cmdTests"]).PerformClick();
                Form tests = Application.OpenForms.OfType<frmTests>().Single();
                // Selecting "0" and then "1" prints twice in that order, which gives the two
                // expected lines.
                foreach (string value in new[] { "0", "1" })
                {
                    ((ComboBox)tests.Controls["comboBoxCut"]).SelectedItem = value;
                    ((Button)tests.Controls["cmdTest"]).PerformClick();
                }
                tests.Close();
            }));
            Assert.Equal("АВТООТРЕЗКА ВЫКЛ\nАВТООТРЕЗКА ВКЛ\n", printed);
        }

        [Fact]
        public void SavedSettingsAreUsedAndLoadedAtNextStart()
        {
            OnForm(form =>
            {
                form.Controls["txtPort"].Text = "9101";
                ((Button)form.Controls["cmdSave"]).PerformClick();
            });
            // The port change takes effect at once. The restart below checks that 9101 is read
            // back from the saved file.
            Assert.Equal("OK;F_FISCALIZED\n", Send("9", 9101));
            OnForm(form => form.Close());
            _thread.Join();
            Start();
            OnForm(form => Assert.Equal("9101", form.Controls["txtPort"].Text));
        }
    }
}
