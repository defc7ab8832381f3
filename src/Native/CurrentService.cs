/*
 * Gives the app one place to read and write session and device state. User, warehouse and company
 * pass straight through to DeviceSettings, session and version values go to DesktopClient
 * settings, and the sync history lives only in this instance's memory. The setup and print
 * configuration are saved as XML files in the documents folder from ISQLite, and saving the setup
 * also stores its warehouses through the async data service. The load methods return null or an
 * empty lookup instead of throwing when a file is missing or cannot be read.
 */
using System;
using System.Linq;
using System.IO;
using System.Xml.Serialization;
using Evtetro.WMS.Sync.Model;
using Evtetro.WMS.Desktop.DataAccess;
using Evtetro.WMS.Sync.Data;
using Evtetro.WMS.Desktop.Services;
using Evtetro.Common;
using Acr.Settings;
using Evtetro.WMS.Sync.Services;
using XLabs.Ioc;
using Evtetro.WMS.Desktop;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Globalization;
using Evtetro.WMS.Native;
using Xamarin.Forms;

[assembly: Xamarin.Forms.Dependency(typeof(Evtetro.WMS.Native.CurrentService))]
namespace Evtetro.WMS.Native
{
	public class CurrentService : ICurrentService
	{
		private IDataService _dataService;
		private IDataAsyncService _dataAsyncService;
		
		public CurrentService()
		{
			_dataService = Resolver.Resolve<IDataService>();
			_dataAsyncService = Resolver.Resolve<IDataAsyncService>();
		}

		public Evtetro.WMS.Desktop.DataAccess.MFUser CurrentUser
		{
			get => DeviceSettings.CurrentUser;
			set => DeviceSettings.CurrentUser = value;
		}

		public Evtetro.WMS.Desktop.DataAccess.Warehouse CurrentWarehouse
		{
			get => DeviceSettings.CurrentWarehouse;
			set => DeviceSettings.CurrentWarehouse = value;
		}

		public Company CurrentCompany
        {
			get => DeviceSettings.CurrentCompany;
			set => DeviceSettings.CurrentCompany = value;
		}

		public List<Company> Companies
		{
			get => DeviceSettings.Setup.Companies;
		}
		public string CurrentCompanyCode
        {
            get => DeviceSettings.CurrentCompanyCode;
		}
		public string SessionId
		{
			// A missing setting comes back as an empty string rather than null.
			get => DesktopClient.GetStringSetting("SessionId").NullToEmptyString();
			set => DesktopClient.Settings["SessionId"] = value;
		}
		public string ConnectItVersion => DesktopClient.GetStringSetting("ConnectIt").NullToEmptyString();

		public double ConnectIT
		{
			get
			{
				double ret = 0d;
				if (string.IsNullOrEmpty(ConnectItVersion))
					return ret;

				var ver = ConnectItVersion.Split(new[] { '.' }, 4);
				if (ver.Length < 4)
				{
					return 0d;
				}

				double.TryParse($"{ver[0]}.{Convert.ToInt32(ver[1]):D2}{Convert.ToInt32(ver[2]):D2}{ver[3]}", NumberStyles.Float, CultureInfo.InvariantCulture, out ret);

				return ret;
			}
		}

		public string WebAddress
		{
			// Rebuilt from the Server and Port settings on every read. A null setting becomes an
			// empty segment in the address.
			get => $"https://{DesktopClient.GetStringSetting("Server")}:{DesktopClient.GetStringSetting("Port")}/";
		}

		private List<Record100SyncRequest> _syncHistory = new List<Record100SyncRequest>();
		public List<Record100SyncRequest> SyncHistory
		{
			get
			{
				return _syncHistory;
			}
			set
			{
				_syncHistory = value;
			}
		}

		public bool HasModKey(string key)
        {
            return DeviceSettings.HasModKey(key);
        }

		public void SaveMFSetup(MFSetup setup)
		{
			try
			{
				var sqlite = Resolver.Resolve<ISQLite>();
				if (setup.Warehouses.Any())
				{
					// The JSON round trip converts the setup's warehouses into the sync model's
					// Warehouse type by matching property names.
					var warehouses = JsonConvert.DeserializeObject<List<Evtetro.WMS.Sync.Model.Warehouse>>(JsonConvert.SerializeObject(setup.Warehouses));
					// ToList forces the Select to run, and that run is what writes the composite
					// ERP code and company code ID into each warehouse. The list it returns is
					// discarded.
					warehouses.Select(w =>
					{
						w.ID = $"{w.ERPCode}||{w.CompanyCode}";
						return w;
					}).ToList();

					if (_dataAsyncService == null)
						_dataAsyncService = Resolver.Resolve<IDataAsyncService>();
					_dataAsyncService.SaveAllItemsString<Evtetro.WMS.Sync.Model.Warehouse>(warehouses);
				}

				// The XML file is written even when there are no warehouses, and passing false
				// overwrites any existing file. Exceptions are only logged, so the caller is not
				// told that the save failed.
				XmlSerializer serializer = new XmlSerializer(typeof(MFSetup));
				using (var writer = new StreamWriter(System.IO.Path.Combine(sqlite.GetDocumentsPath(), "mfsetup.xml"), false))
				{
					serializer.Serialize(writer, setup);
					writer.Close();
				}
			}
			catch (Exception ex)
			{
				LogWriterClass.WriteErrorLog("SaveMFSetup", ex, "None");
			}
		}

		public MFSetup LoadMFSetup()
		{
			try
			{
				var documentsPath = Resolver.Resolve<ISQLite>().GetDocumentsPath();
				var filename = System.IO.Path.Combine(documentsPath, "mfsetup.xml");
				XmlSerializer serializer = new XmlSerializer(typeof(MFSetup));
				if (File.Exists(filename))
				{
					using (FileStream myFileStream = new FileStream(filename, FileMode.Open))
					{
						return (MFSetup)serializer.Deserialize(myFileStream);
					}
				}
			}
			catch (Exception ex)
			{
				return null;
			}
			return null;
		}

		public void SavePrintConfig(Lookup<PrintConfig> printConfig)
		{
			try
			{
				var documentsPath = Resolver.Resolve<ISQLite>().GetDocumentsPath();
				XmlSerializer serializer = new XmlSerializer(typeof(List<PrintConfig>));
				using (var writer = new StreamWriter(System.IO.Path.Combine(documentsPath, "printconfig.xml"), false))
				{
					// Only RecordList is written. LoadPrintConfig wraps the list back into a new
					// Lookup, so nothing else on the Lookup survives a save. Errors here are
					// swallowed without logging.
					serializer.Serialize(writer, printConfig.RecordList);
					writer.Close();
				}
			}
			catch (Exception ex)
			{
			}
		}

		public Lookup<PrintConfig> LoadPrintConfig()
		{
			try
			{
				var documentsPath = Resolver.Resolve<ISQLite>().GetDocumentsPath();
				var filename = System.IO.Path.Combine(documentsPath, "printconfig.xml");
				XmlSerializer serializer = new XmlSerializer(typeof(List<PrintConfig>));
				if (File.Exists(filename))
				{
					using (FileStream myFileStream = new FileStream(filename, FileMode.Open))
					{
						var result = (List<PrintConfig>)serializer.Deserialize(myFileStream);
						return new Lookup<PrintConfig> { RecordList = result };
					}
				}
			}
			catch (Exception ex)
			{
			}
			// A missing or unreadable file yields an empty Lookup, not null, unlike LoadMFSetup.
			return new Lookup<PrintConfig>();
		}
	}
}
