/*
 * Reads the app's version name, version code, package name and the Android release once, in the
 * constructor, and exposes them as fixed strings.
 */
using System;
using System.Globalization;
using Android.Content;
using Java.Lang;
using RalsaLix.Core.Plugins;

namespace RalsaLix.Droid.Plugins
{
    public class VersionPlugin : IVersionPlugin
    {

        public VersionPlugin(Context context)
        {
            var pi = context.PackageManager.GetPackageInfo(context.PackageName, 0);
            Version = pi.VersionName;
            Build = pi.VersionCode.ToString(CultureInfo.InvariantCulture);
            AndroidVersion = Android.OS.Build.VERSION.Release; 
            PackageName = context.PackageName;
        }

        /// <summary>
        /// Combines name and code: a VersionName of 1.4 and a VersionCode of 27 give "Version: 1.4
        /// (27)".
        /// </summary>
        public string FullVersion => string.Format("Version: {0} ({1})", Version, Build);

        public string Version { get; private set; }
        
        public string Build { get; private set; }
        
        public string AndroidVersion { get; private set; }

        public string PackageName { get; private set; }
    }
}
