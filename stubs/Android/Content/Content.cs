// Stand-in for Android.Content (Context, Intent, IntentFilter, BroadcastReceiver, shared
// preferences), Android.Content.PM (package info from the app's manifest), Android.Content.Res
// (values read from the app's Resources/values) and Android.OS (Bundle, Handler, Build,
// PowerManager), Android.Preferences, Android.Provider and Android.Net.Wifi.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Android.App;
using Newtonsoft.Json;

namespace Android.Content
{
    public enum FileCreationMode
    {
        Private = 0
    }

    public abstract class Context : Java.Lang.Object
    {
        public const string NotificationService = "notification";
        public const string WifiService = "wifi";
        public const string PowerService = "power";
        public const string WindowService = "window";

        public virtual Context ApplicationContext => AndroidHost.Application;
        public string PackageName => PM.PackageManager.Manifest.Attribute("package").Value;
        public PM.PackageManager PackageManager { get; } = new PM.PackageManager();
        public Res.Resources Resources { get; } = new Res.Resources();
        public ContentResolver ContentResolver { get; } = new ContentResolver();

        public object GetSystemService(string name)
        {
            switch (name)
            {
                case NotificationService: return new NotificationManager();
                case WifiService: return new Android.Net.Wifi.WifiManager();
                case PowerService: return new Android.OS.PowerManager();
                case WindowService: return new Android.Views.WindowManager();
                default: return null;
            }
        }

        /// <summary>
        /// Each call reads the file into a new instance and ignores the mode, while Android hands
        /// out one shared instance per name, so here a change made through one instance is not seen
        /// by another obtained earlier.
        /// </summary>
        public ISharedPreferences GetSharedPreferences(string name, FileCreationMode mode) => new SharedPreferences(name);

        public virtual void StartActivity(Intent intent) => AndroidHost.Post(() => Activity.Launch(intent));

        public void StartService(Intent intent) => AndroidHost.Post(() => Service.Deliver(intent));

        /// <summary>
        /// The broadcast permission and the scheduler are ignored here, while Android delivers only
        /// from senders holding that permission and runs OnReceive on the scheduler's thread.
        /// </summary>
        public void RegisterReceiver(BroadcastReceiver receiver, IntentFilter filter, string broadcastPermission, Android.OS.Handler scheduler)
            => AndroidHost.Receivers.Add(new KeyValuePair<BroadcastReceiver, IntentFilter>(receiver, filter));

        public void UnregisterReceiver(BroadcastReceiver receiver) => AndroidHost.Receivers.RemoveAll(r => r.Key == receiver);
    }

    public class ContentResolver
    {
    }

    public class Intent : Java.Lang.Object
    {
        public const string ActionBootCompleted = "android.intent.action.BOOT_COMPLETED";

        public Intent(string action)
        {
            Action = action;
        }

        public Intent(Context context, Type type)
        {
            ComponentType = type;
        }

        public string Action { get; set; }
        /// <summary>The activity or service class the intent names.</summary>
        public Type ComponentType { get; private set; }
        public Android.OS.Bundle Extras { get; } = new Android.OS.Bundle();
        /// <summary>The view model request MvvmCross's presenter sends with the intent.</summary>
        public Cirrious.MvvmCross.ViewModels.MvxViewModelRequest Request { get; set; }

        public Intent PutExtra(string name, string value)
        {
            Extras.PutString(name, value);
            return this;
        }

        public Intent SetClass(Context context, Type type)
        {
            ComponentType = type;
            return this;
        }
    }

    public class IntentFilter : Java.Lang.Object
    {
        public IntentFilter(string action)
        {
            Actions = new[] { action };
        }

        public string[] Actions { get; private set; }
        public int Priority { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class IntentFilterAttribute : Attribute
    {
        public IntentFilterAttribute(string[] actions)
        {
            Actions = actions;
        }

        public string[] Actions { get; private set; }
        public string[] Categories { get; set; }
        public int Priority { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class BroadcastReceiverAttribute : Attribute
    {
        public string Permission { get; set; }
    }

    public abstract class BroadcastReceiver : Java.Lang.Object
    {
        public bool IsAbortBroadcast { get; set; }

        public abstract void OnReceive(Context context, Intent intent);

        public void InvokeAbortBroadcast() => IsAbortBroadcast = true;

        /// <summary>
        /// Empty here, while Android records the code, data and extras as the result of an ordered
        /// broadcast.
        /// </summary>
        public void SetResult(Result code, string data, Android.OS.Bundle extras)
        {
        }
    }

    public interface ISharedPreferencesEditor
    {
        ISharedPreferencesEditor PutString(string key, string value);
        ISharedPreferencesEditor PutInt(string key, int value);
        ISharedPreferencesEditor PutBoolean(string key, bool value);
        bool Commit();
    }

    public interface ISharedPreferences
    {
        string GetString(string key, string defValue);
        int GetInt(string key, int defValue);
        ISharedPreferencesEditor Edit();
    }

    /// <summary>A preferences file kept as JSON in the data folder's shared_prefs.</summary>
    internal class SharedPreferences : ISharedPreferences, ISharedPreferencesEditor
    {
        private readonly string _path;
        private readonly Dictionary<string, object> _values;

        public SharedPreferences(string name)
        {
            _path = Path.Combine(AndroidHost.DataFolder, "shared_prefs", name + ".json");
            _values = File.Exists(_path)
                ? JsonConvert.DeserializeObject<Dictionary<string, object>>(File.ReadAllText(_path))
                : new Dictionary<string, object>();
        }

        public string GetString(string key, string defValue) => _values.TryGetValue(key, out var v) ? (string)v : defValue;
        public int GetInt(string key, int defValue) => _values.TryGetValue(key, out var v) ? Convert.ToInt32(v) : defValue;
        /// <summary>
        /// Edit returns the preferences themselves, so a Put is seen by the getters before Commit,
        /// unlike Android, where an editor's changes take effect only on commit or apply.
        /// </summary>
        public ISharedPreferencesEditor Edit() => this;
        public ISharedPreferencesEditor PutString(string key, string value) => Put(key, value);
        public ISharedPreferencesEditor PutInt(string key, int value) => Put(key, value);
        public ISharedPreferencesEditor PutBoolean(string key, bool value) => Put(key, value);

        private ISharedPreferencesEditor Put(string key, object value)
        {
            _values[key] = value;
            return this;
        }

        public bool Commit()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(_path));
            File.WriteAllText(_path, JsonConvert.SerializeObject(_values));
            return true;
        }
    }
}

namespace Android.Content.PM
{
    public enum ScreenOrientation
    {
        Unspecified,
        Landscape,
        Portrait
    }

    public class PackageInfo
    {
        public string VersionName { get; set; }
        public int VersionCode { get; set; }
    }

    public class PackageManager
    {
        private static readonly XNamespace AndroidNs = "http://schemas.android.com/apk/res/android";

        /// <summary>The app's Properties/AndroidManifest.xml, copied beside the program.</summary>
        internal static XElement Manifest => XDocument.Load(Path.Combine(AppContext.BaseDirectory, "AndroidManifest.xml")).Root;

        public PackageInfo GetPackageInfo(string packageName, int flags)
        {
            var manifest = Manifest;
            if (manifest.Attribute("package").Value != packageName)
                throw new NameNotFoundException();
            return new PackageInfo
            {
                VersionName = manifest.Attribute(AndroidNs + "versionName").Value,
                VersionCode = int.Parse(manifest.Attribute(AndroidNs + "versionCode").Value)
            };
        }

        public class NameNotFoundException : Java.Lang.Exception
        {
        }
    }
}

namespace Android.Content.Res
{
    public class Configuration : Java.Lang.Object
    {
    }

    /// <summary>Values from the app's Resources/values files, by resource id.</summary>
    public class Resources
    {
        private static string Value(int id)
        {
            var name = Android.Views.ResourceMap.Name(id);
            var folder = Path.Combine(AppContext.BaseDirectory, "Resources", "values");
            // A name that no values file defines throws InvalidOperationException here, while
            // Android throws Resources.NotFoundException.
            return Directory.GetFiles(folder, "*.xml").SelectMany(f => XDocument.Load(f).Root.Elements())
                .First(e => (string)e.Attribute("name") == name).Value;
        }

        public Android.Graphics.Color GetColor(int id) => Android.Graphics.Color.ParseColor(Value(id));

        public int GetDimensionPixelSize(int id) => Pixels(Value(id));

        /// <summary>A dimension in pixels: dp and sp are scaled by the display's density, as Android does; px is as given.</summary>
        internal static int Pixels(string value)
        {
            // Only digits and dots are read, so a negative value such as -4dp fails to parse here,
            // while Android accepts it.
            var number = float.Parse(new string(value.TakeWhile(c => char.IsDigit(c) || c == '.').ToArray()), System.Globalization.CultureInfo.InvariantCulture);
            // Here sp uses the same density as dp, while Android also scales sp by the user's font
            // size. A px value is truncated here, while Android rounds it and gives at least 1
            // pixel for any nonzero value.
            return value.EndsWith("px") ? (int)number : (int)(number * new Android.Util.DisplayMetrics().Density + 0.5f);
        }

        public string GetString(int id) => Value(id);

        public Android.Util.DisplayMetrics DisplayMetrics { get; } = new Android.Util.DisplayMetrics();
    }
}

namespace Android.OS
{
    public class Bundle : Java.Lang.Object
    {
        private readonly Dictionary<string, object> _values = new Dictionary<string, object>();

        public string GetString(string key) => _values.TryGetValue(key, out var v) ? v as string : null;
        public void PutString(string key, string value) => _values[key] = value;
        /// <summary>
        /// A value stored as another type throws here, while Android's Bundle returns 0 in that
        /// case.
        /// </summary>
        public int GetInt(string key) => _values.TryGetValue(key, out var v) ? (int)v : 0;
        public void PutInt(string key, int value) => _values[key] = value;
    }

    /// <summary>Posts to the main loop.</summary>
    public class Handler : Java.Lang.Object
    {
        public bool PostDelayed(Action action, long delayMillis)
        {
            AndroidHost.PostDelayed(action, delayMillis);
            return true;
        }
    }

    public enum BuildVersionCodes
    {
        JellyBean = 16,
        Lollipop = 21,
        LollipopMr1 = 22
    }

    public static class Build
    {
        public static class VERSION
        {
            public static string Release => "5.1";
            public static BuildVersionCodes SdkInt => BuildVersionCodes.LollipopMr1;
        }
    }

    [Flags]
    public enum WakeLockFlags
    {
        Partial = 1
    }

    public class PowerManager : Java.Lang.Object
    {
        public static PowerManager FromContext(Android.Content.Context context) => new PowerManager();

        public WakeLock NewWakeLock(WakeLockFlags flags, string tag) => new WakeLock();

        public class WakeLock : Java.Lang.Object
        {
            /// <summary>
            /// Empty here, while Android keeps the CPU running while the lock is held.
            /// </summary>
            public void Acquire()
            {
            }
        }
    }
}

namespace Android.Preferences
{
    public static class PreferenceManager
    {
        public static Android.Content.ISharedPreferences GetDefaultSharedPreferences(Android.Content.Context context)
            => context.GetSharedPreferences(context.PackageName + "_preferences", Android.Content.FileCreationMode.Private);
    }
}

namespace Android.Provider
{
    public static class Settings
    {
        public static class Secure
        {
            public const string AndroidId = "android_id";

            /// <summary>The device's id, fixed for its data folder.</summary>
            public static string GetString(Android.Content.ContentResolver resolver, string name)
                => name == AndroidId ? DeviceId.Hex(8) : null;
        }
    }

    internal static class DeviceId
    {
        public static string Hex(int bytes)
        {
            var hash = System.Security.Cryptography.SHA256.HashData(System.Text.Encoding.UTF8.GetBytes(AndroidHost.DataFolder));
            return Convert.ToHexString(hash, 0, bytes).ToLowerInvariant();
        }
    }
}

namespace Android.Net.Wifi
{
    public class WifiManager : Java.Lang.Object
    {
        public WifiInfo ConnectionInfo { get; } = new WifiInfo();
    }

    public class WifiInfo
    {
        /// <summary>A locally administered MAC, fixed for the device's data folder.</summary>
        public string MacAddress => "02:" + string.Join(":", Enumerable.Range(0, 5).Select(i => Android.Provider.DeviceId.Hex(5).Substring(i * 2, 2)));
    }
}
