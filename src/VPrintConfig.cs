using System;
using System.IO;
using System.Xml.Serialization;

namespace VPrintServer
{
	#region VPrintConfig

	/// <summary>Настройки программы, хранятся в VPrintServer.xml рядом с программой</summary>
	public class VPrintConfig
	{
		#region Поля VPrintConfig

		public string IpAddress = "127.0.0.1";
		public int Port = 9100;
		public string PrinterName = "";
		public string FiscalComPort = "1";
		public bool EnableLog = true;
		public string LogFilePath = "VPrintServer.log";
		#endregion
		#region Методы VPrintConfig

		public static VPrintConfig Load()
		{
			if (!File.Exists(FilePath)) return new VPrintConfig();
			using (FileStream stream = File.OpenRead(FilePath))
				return (VPrintConfig)new XmlSerializer(typeof(VPrintConfig)).Deserialize(stream);
		}

		public void Save()
		{
			using (FileStream stream = File.Create(FilePath))
				new XmlSerializer(typeof(VPrintConfig)).Serialize(stream, this);
		}
		#endregion
		#region Private поля VPrintConfig

		private static readonly string FilePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "VPrintServer.xml");
		#endregion
	}
	#endregion
}
