/*
 * Static helpers for a print server host: local IPv4 addresses, the default and installed Windows
 * printers, whether a named printer is offline, and a timestamped log file. Logging reads
 * EnableLog and LogFilePath from the shared VprintConfig on every call. Failed printer lookups are
 * logged and return null or partial results instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Drawing.Printing;
using System.IO;
using System.Management;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;

namespace VPrintServer
{
    public static class AutPrint
    {
        /// <summary>
        /// Shared, mutable configuration; changing it affects all later WriteToLog calls.
        /// </summary>
        public static VPrintConfig VprintConfig = new VPrintConfig();

        /// <summary>Список IPv4-адресов текущего хоста</summary>
        public static List<string> LocalIpAddresses()
        {
            // Loopback is added first, so the list is never empty; IPv6 addresses are skipped.
            List<string> result = new List<string> { "127.0.0.1" };
            foreach (IPAddress ip in Dns.GetHostAddresses(Dns.GetHostName()))
            {
                if (ip.AddressFamily == AddressFamily.InterNetwork)
                    result.Add(ip.ToString());
            }
            return result;
        }

        /// <summary>Имя принтера, установленного в Windows по умолчанию</summary>
        public static string GetDefaultPrinterName()
        {
            try
            {
                ManagementObjectSearcher moS = new ManagementObjectSearcher(
                    new ObjectQuery("SELECT * FROM Win32_Printer"));
                foreach (ManagementObject mo in moS.Get())
                {
                    // Printers with a null Default are skipped; the first marked true wins,
                    // otherwise null.
                    if (mo["Default"] != null && (bool)mo["Default"])
                        return mo["Name"] as string;
                }
                return null;
            }
            catch (Exception e)
            {
                WriteToLog("Произошла ошибка в процессе определения принтера по умолчанию. " + e.Message);
                return null;
            }
        }

        /// <summary>Список установленных принтеров в Windows</summary>
        public static string[] GetInstalledPrinters()
        {
            // Length is fixed before the try, so a failure midway returns the array with trailing
            // null entries.
            string[] printers = new string[PrinterSettings.InstalledPrinters.Count];
            try
            {
                for (int i = 0; i < printers.Length; i++)
                    printers[i] = PrinterSettings.InstalledPrinters[i];
            }
            catch (Exception e)
            {
                WriteToLog("Произошла ошибка во время получения списка установленных в ОС принтеров. " + e.Message);
            }
            return printers;
        }

        /// <summary>Проверка: подключён ли принтер (не «Работать автономно»)</summary>
        public static bool IsConnected(string askedPrinter)
        {
            ManagementObjectSearcher moS = new ManagementObjectSearcher("SELECT * FROM Win32_Printer");
            foreach (ManagementObject mo in moS.Get())
            {
                // Exact, case-sensitive match; an unknown name returns false, the same as an
                // offline printer.
                if (mo["Name"].ToString() == askedPrinter)
                {
                    // Compared as text, so any value other than "true" counts as connected.
                    return mo["WorkOffline"].ToString().ToLower() != "true";
                }
            }
            return false;
        }

        /// <summary>Запись в лог-файл</summary>
        public static void WriteToLog(string record)
        {
            if (!VprintConfig.EnableLog) return;
            try
            {
                // A new file first gets a creation line; both branches append in UTF-8.
                if (File.Exists(VprintConfig.LogFilePath))
                {
                    StreamWriter writer = new StreamWriter(VprintConfig.LogFilePath, true, Encoding.UTF8);
                    writer.WriteLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss :: ") + record);
                    writer.Close();
                }
                else
                {
                    StreamWriter writer = new StreamWriter(VprintConfig.LogFilePath, true, Encoding.UTF8);
                    writer.WriteLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss :: ") + "Лог файл создан.");
                    writer.WriteLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss :: ") + record);
                    writer.Close();
                }
            }
            catch (IOException e)
            {
                // Only IOException is caught; UnauthorizedAccessException and others reach the
                // caller.
                MessageBox.Show("Ошибка ввода/вывода! Невозможно создать или открыть log-файл. " + e.Message);
            }
        }

        public struct ManagePrinters
        {
            [DllImport("winspool.drv", CharSet = CharSet.Auto, SetLastError = true)]
            public static extern bool SetDefaultPrinter(string name);
        }
    }
}
