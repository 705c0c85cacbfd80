using System.Collections.Generic;
using Cirrious.CrossCore;
using Cirrious.MvvmCross.Plugins.File;
using Newtonsoft.Json;

namespace RalsaLix.Core.Helpers
{
	/// <summary>
	/// The app's settings, kept in settings.json in the file store's root so a later start finds
	/// them again; each change is written at once.
	/// </summary>
	public class AppSettings
	{
		private const string FileName = "settings.json";
		private static AppSettings _instance;

		private readonly IMvxFileStore _fileStore;
		private readonly Dictionary<string, string> _values;

		private AppSettings(IMvxFileStore fileStore)
		{
			_fileStore = fileStore;
			string json;
			_values = fileStore.TryReadTextFile(FileName, out json)
				? JsonConvert.DeserializeObject<Dictionary<string, string>>(json)
				: new Dictionary<string, string>();
		}

		/// <summary>
		/// The settings of the registered file store; a new store (a new data folder) reads its own.
		/// </summary>
		public static AppSettings Instance
		{
			get
			{
				var fileStore = Mvx.Resolve<IMvxFileStore>();
				var instance = _instance;
				if (instance == null || instance._fileStore != fileStore)
					_instance = instance = new AppSettings(fileStore);
				return instance;
			}
		}

		private string Get(string key)
		{
			lock (_values)
			{
				string value;
				return _values.TryGetValue(key, out value) ? value : null;
			}
		}

		private void Set(string key, string value)
		{
			lock (_values)
			{
				_values[key] = value;
				_fileStore.WriteFile(FileName, JsonConvert.SerializeObject(_values));
			}
		}

		/// <summary>
		/// host[:port] of the server.
		/// </summary>
		public string Host { get { return Get("Host"); } set { Set("Host", value); } }

		public string Server
		{
			get { return "http://" + Host; }
		}

		public string CurrentHotelId { get { return Get("CurrentHotelId"); } set { Set("CurrentHotelId", value); } }
		public string MeterMac { get { return Get("MeterMac"); } set { Set("MeterMac", value); } }
		public string MeterName { get { return Get("MeterName"); } set { Set("MeterName", value); } }
		public string MeterIp { get { return Get("MeterIp"); } set { Set("MeterIp", value); } }
		public string AuthKey { get { return Get("AuthKey"); } set { Set("AuthKey", value); } }
		public string UserName { get { return Get("UserName"); } set { Set("UserName", value); } }
		public string Name { get { return Get("Name"); } set { Set("Name", value); } }

		public string GetCurrentFloor(string hotelId)
		{
			return Get("CurrentFloor/" + hotelId);
		}

		public void SetCurrentFloor(string hotelId, string floor)
		{
			Set("CurrentFloor/" + hotelId, floor);
		}
	}
}
