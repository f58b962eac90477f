using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Windows.Forms;
using VPrintServer.Printers;

namespace VPrintServer
{
    public partial class frmMain : Form
    {
        private ConnectionListener _listener;

        public frmMain()
        {
            InitializeComponent();
        }

        private void frmMain_Load(object sender, EventArgs e)
        {
            VPrintConfig config = AutPrint.VprintConfig = VPrintConfig.Load();
            cmbAddress.Items.AddRange(AutPrint.LocalIpAddresses().ToArray());
            cmbAddress.Text = config.IpAddress;
            txtPort.Text = config.Port.ToString();
            cmbPrinter.Items.AddRange(AutPrint.GetInstalledPrinters());
            cmbPrinter.Text = config.PrinterName != "" ? config.PrinterName : AutPrint.GetDefaultPrinterName();
            txtComPort.Text = config.FiscalComPort;
            chkLog.Checked = config.EnableLog;
            StartListening();
        }

        private void cmdSave_Click(object sender, EventArgs e)
        {
            VPrintConfig config = AutPrint.VprintConfig;
            int port;
            if (!int.TryParse(txtPort.Text, out port))
            {
                lblStatus.Text = "Неверный номер порта: " + txtPort.Text;
                return;
            }
            config.Port = port;
            config.IpAddress = cmbAddress.Text;
            config.PrinterName = cmbPrinter.Text;
            config.FiscalComPort = txtComPort.Text;
            config.EnableLog = chkLog.Checked;
            config.Save();
            _listener?.Stop();
            StartListening();
        }

        private void cmdTests_Click(object sender, EventArgs e)
        {
            new frmTests().Show();
        }

        private void frmMain_FormClosing(object sender, FormClosingEventArgs e)
        {
            _listener?.Stop();
        }

        private void StartListening()
        {
            VPrintConfig config = AutPrint.VprintConfig;
            try
            {
                _listener = new ConnectionListener(IPAddress.Parse(config.IpAddress), config.Port);
                _listener.ClientConnect += Listener_ClientConnect;
                _listener.Start();
                lblStatus.Text = "Сервер ожидает заданий на " + config.IpAddress + ":" + config.Port;
            }
            catch (Exception ex)
            {
                _listener = null;
                lblStatus.Text = "Ошибка запуска сервера: " + ex.Message;
                AutPrint.WriteToLog(lblStatus.Text);
            }
        }

        /// <summary>Задание клиента: текст UTF-8 до конца передачи, ответ одной строкой</summary>
        private void Listener_ClientConnect(object sender, ClientConnectEventArgs e)
        {
            string answer;
            try
            {
                string text;
                using (StreamReader reader = new StreamReader(new NetworkStream(e.Client), Encoding.UTF8))
                    text = reader.ReadToEnd();
                if (text.TrimStart().StartsWith("<"))
                {
                    string printer = AutPrint.VprintConfig.PrinterName;
                    if (!string.IsNullOrEmpty(printer))
                    {
                        if (!AutPrint.IsConnected(printer))
                            throw new InvalidOperationException("Принтер " + printer + " не подключен.");
                        AutPrint.ManagePrinters.SetDefaultPrinter(printer);
                    }
                    Invoke(new Action(() => new CodeHtmlPrinter(text).PrintHtmlPage()));
                    answer = "OK;";
                }
                else
                {
                    DatecsFiscalOperation operation = new DatecsFiscalOperation(text);
                    answer = (operation.Execute() ? "OK;" : "ERROR;") + operation.ErrorString;
                }
            }
            catch (Exception ex)
            {
                AutPrint.WriteToLog("Ошибка при выполнении задания клиента. " + ex.Message);
                answer = "ERROR;" + ex.Message;
            }
            try
            {
                e.Client.Send(Encoding.UTF8.GetBytes(answer + "\n"));
            }
            catch (SocketException ex)
            {
                AutPrint.WriteToLog("Не удалось отправить ответ клиенту. " + ex.Message);
            }
            e.Client.Close();
        }
    }
}
