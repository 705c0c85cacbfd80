/*
 * Returns the device log as one string by running logcat with -d, which dumps the current buffer
 * and exits, then reading its standard output to the end.
 */
using System.IO;
using Java.Lang;
using RalsaLix.Core.Plugins;

namespace RalsaLix.Droid.Plugins
{
    public class LogReader : ILogReader
    {
        public string ReadAll()
        {
            var process = Runtime.GetRuntime().Exec("logcat -d");
            using (var streamReader = new StreamReader(process.InputStream))
            {
                var log = streamReader.ReadToEnd();
                // Destroying the finished process closes its other streams too.
                process.Destroy();
                return log;
            }
        }
    }
}
