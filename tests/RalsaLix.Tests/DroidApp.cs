using System;
using System.IO;
using System.Linq;
using System.Threading;
using Android.App;
using Android.Views;
using Android.Widget;
using RalsaLix.Host;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace RalsaLix.Tests
{
    /// <summary>
    /// The app started as the host example starts it (MyApp, the launcher, the real Setup) on a new
    /// data folder whose Host setting names the server stand-in; driven by the host's commands.
    /// </summary>
    public sealed class DroidApp : IDisposable
    {
        public DroidApp(ServerFixture server, bool signIn = true)
        {
            Server = server;
            Folder = Path.Combine(Path.GetTempPath(), "ralsalix-droid-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Folder);
            File.WriteAllText(Path.Combine(Folder, "settings.json"), "{\"Host\":\"" + server.Host + "\"}");
            Screen.Start(Folder);
            if (signIn)
                Run("type userName terry@techs.example", "type password fixit42", "tap signin");
        }

        public ServerFixture Server { get; }
        public string Folder { get; }

        /// <summary>Runs the host's commands; the screen after the last.</summary>
        public string Run(params string[] commands) => commands.Select(Screen.Execute).ToList().Last();

        /// <summary>Runs the main loop until the task, started off it, has ended.</summary>
        public T Await<T>(System.Func<System.Threading.Tasks.Task<T>> start)
        {
            var task = System.Threading.Tasks.Task.Run(start);
            while (!task.IsCompleted)
                AndroidHost.Settle(20, 100);
            return task.Result;
        }

        public void Dispose() => SynchronizationContext.SetSynchronizationContext(null);
    }
}
