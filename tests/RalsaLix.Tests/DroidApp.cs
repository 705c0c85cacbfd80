using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text.Json.Nodes;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Microsoft.AspNetCore.Builder;
using Cirrious.MvvmCross.Plugins.Messenger;
using RalsaLix.Core.Services;
using RalsaLix.Core.Services.Messages;
using RalsaLix.Host;
using RalsaLix.Server;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace RalsaLix.Tests
{
    /// <summary>
    /// The server stand-in on a loopback port (a free one unless given), started fresh from the
    /// seed or from a copy of it that a test changed.
    /// </summary>
    public sealed class ServerFixture : IDisposable
    {
        private readonly WebApplication _app;

        public ServerFixture(int port = 0, Action<JsonObject> changeSeed = null)
        {
            var seed = Path.Combine(AppContext.BaseDirectory, "seed.json");
            if (changeSeed != null)
            {
                var copy = (JsonObject)JsonNode.Parse(File.ReadAllText(seed));
                changeSeed(copy);
                seed = Path.Combine(Path.GetTempPath(), "ralsalix-seed-" + Guid.NewGuid().ToString("N") + ".json");
                File.WriteAllText(seed, copy.ToJsonString());
            }
            _app = ServerApp.Build(port, seed, out var store);
            Store = store;
            // Off the app's main loop, whose context would wait for this very thread.
            Task.Run(() => _app.StartAsync()).Wait();
            Host = new Uri(_app.Urls.First()).Authority;
            Port = new Uri(_app.Urls.First()).Port;
        }

        public ServerStore Store { get; }
        public string Host { get; }
        public int Port { get; }

        public JsonObject Item(string kind, string id) => Store.List(kind).OfType<JsonObject>().FirstOrDefault(x => (string)x["id"] == id);

        public void Dispose() => Task.Run(() => _app.StopAsync()).Wait();
    }

    /// <summary>
    /// The app started as the host example starts it (MyApp, the launcher, the real Setup) on a new
    /// data folder whose Host setting names the server stand-in; driven by the host's commands.
    /// </summary>
    public sealed class DroidApp : IDisposable
    {
        public DroidApp(ServerFixture server, bool signIn = true, string user = "terry@techs.example", string password = "fixit42", string settings = "")
        {
            Folder = Path.Combine(Path.GetTempPath(), "ralsalix-droid-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Folder);
            File.WriteAllText(Path.Combine(Folder, "settings.json"), "{\"Host\":\"" + server.Host + "\"" + settings + "}");
            Screen.Start(Folder);
            if (signIn)
                Run("type userName " + user, "type password " + password, "tap signin");
        }

        public string Folder { get; }

        /// <summary>Runs the host's commands; the screen after the last.</summary>
        public string Run(params string[] commands) => commands.Select(Screen.Execute).ToList().Last();

        /// <summary>The Sync menu item once the sync under way has ended (a second one would be dropped), and the screen once the sync it starts has ended.</summary>
        public string Sync()
        {
            WaitUntil(() => !Cirrious.CrossCore.Mvx.Resolve<IHotelService>().IsSyncing);
            var messenger = Cirrious.CrossCore.Mvx.Resolve<IMvxMessenger>();
            bool started = false, ended = false;
            var startedToken = messenger.Subscribe<SyncStartedMessage>(_ => started = true);
            var endedToken = messenger.Subscribe<SyncCompletedMessage>(_ => ended = started);
            Run("menu menu_sync");
            WaitUntil(() => ended);
            messenger.Unsubscribe<SyncStartedMessage>(startedToken);
            messenger.Unsubscribe<SyncCompletedMessage>(endedToken);
            AndroidHost.Settle();
            return Screen.Render();
        }

        /// <summary>A JPEG of that size in the app's folder, as a picture the camera or gallery gives.</summary>
        public string Picture(int width, int height)
        {
            var path = Path.Combine(Folder, "picked-" + width + ".jpg");
            using (var file = File.Create(path))
                new Android.Graphics.Bitmap(width, height).Compress(Android.Graphics.Bitmap.CompressFormat.Jpeg, 90, file);
            return path;
        }

        /// <summary>Runs the command, then the main loop until the screen shows what is expected (a dialog or picture that comes a moment later); that screen.</summary>
        public string RunUntil(string command, string expected)
        {
            Run(command);
            return ScreenWhen(s => s.Contains(expected));
        }

        /// <summary>Runs the main loop, as the host does between commands, until the condition holds.</summary>
        public static void WaitUntil(Func<bool> condition)
        {
            var until = DateTime.UtcNow.AddSeconds(20);
            while (!condition())
            {
                if (DateTime.UtcNow > until)
                    throw new TimeoutException("The condition was not met in time");
                AndroidHost.Settle(20, 100);
            }
        }

        /// <summary>The screen once the condition holds for it.</summary>
        public static string ScreenWhen(Func<string, bool> condition)
        {
            WaitUntil(() => condition(Screen.Render()));
            return Screen.Render();
        }

        /// <summary>No network from here on, as with the device's radio off: every request fails.</summary>
        public static void ShutOffNetwork() => HttpClientFactory.Get = () => new HttpClient(new NoNetwork());

        private class NoNetwork : HttpMessageHandler
        {
            protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
                => throw new HttpRequestException("Network is unreachable");
        }

        public void Dispose() => SynchronizationContext.SetSynchronizationContext(null);
    }
}
