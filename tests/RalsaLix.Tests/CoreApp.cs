using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Acr.MvvmCross.Plugins.BarCodeScanner;
using Acr.MvvmCross.Plugins.UserDialogs;
using Cirrious.CrossCore;
using Cirrious.CrossCore.IoC;
using Cirrious.CrossCore.Platform;
using Cirrious.MvvmCross.Community.Plugins.Sqlite;
using Cirrious.MvvmCross.Plugins.File;
using Cirrious.MvvmCross.Plugins.Messenger;
using Cirrious.MvvmCross.ViewModels;
using Microsoft.AspNetCore.Builder;
using RalsaLix.Core;
using RalsaLix.Core.Helpers;
using RalsaLix.Core.Interfaces;
using RalsaLix.Core.Plugins;
using RalsaLix.Core.Services;
using RalsaLix.Server;

namespace RalsaLix.Tests
{
    /// <summary>
    /// The server stand-in on a free loopback port, started fresh from the seed.
    /// </summary>
    public sealed class ServerFixture : IDisposable
    {
        private readonly WebApplication _app;

        public ServerFixture()
        {
            ServerStore store;
            _app = ServerApp.Build(0, Path.Combine(AppContext.BaseDirectory, "seed.json"), out store);
            Store = store;
            _app.StartAsync().Wait();
            Host = new Uri(System.Linq.Enumerable.First(_app.Urls)).Authority;
        }

        public ServerStore Store { get; }
        public string Host { get; }

        public void Dispose() => _app.StopAsync().Wait();
    }

    /// <summary>
    /// The core set up as App.Initialize does, on the platform services a test registers: file
    /// store on a new folder, SQLite, the messenger, and recorders for navigation, closing, toasts
    /// and dialogs.
    /// </summary>
    public class CoreApp : IMvxViewDispatcher, IViewModelCloser, IToastPlugin, IUserDialogService, IBarCodeScanner, IDialogPlugin, IVersionPlugin, IDebugTrace, IBluetoothMeterService
    {
        public CoreApp(string host, bool signIn = true)
        {
            Folder = Path.Combine(Path.GetTempPath(), "ralsalix-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Folder);
            MvxSimpleIoCContainer.Initialize();
            FileStore = new MvxFileStore(Folder);
            Mvx.RegisterSingleton<IMvxFileStore>(FileStore);
            Mvx.RegisterSingleton<ISQLiteConnectionFactory>(new SQLiteConnectionFactory(FileStore.NativePath));
            Mvx.RegisterSingleton<IMvxMessenger>(new MvxMessengerHub());
            Mvx.RegisterSingleton<IMvxViewDispatcher>(this);
            Mvx.RegisterSingleton<IViewModelCloser>(this);
            Mvx.RegisterSingleton<IToastPlugin>(this);
            Mvx.RegisterSingleton<IUserDialogService>(this);
            Mvx.RegisterSingleton<IBarCodeScanner>(this);
            Mvx.RegisterSingleton<IDialogPlugin>(this);
            Mvx.RegisterSingleton<IVersionPlugin>(this);
            Mvx.RegisterSingleton<IDebugTrace>(this);
            Mvx.RegisterSingleton<IMvxTrace>(this);
            Mvx.RegisterSingleton<IBluetoothMeterService>(this);
            new App().Initialize();
            AppSettings.Instance.Host = host;
            if (signIn)
                Assert(Mvx.Resolve<ISigninService>().Signin("terry@techs.example", "fixit42").Result == null);
        }

        private static void Assert(bool condition)
        {
            if (!condition)
                throw new InvalidOperationException("The test's setup failed");
        }

        public string Folder { get; }
        public MvxFileStore FileStore { get; }
        public IHotelService Hotels => Mvx.Resolve<IHotelService>();
        public List<MvxViewModelRequest> Shown { get; } = new List<MvxViewModelRequest>();
        public List<MvxViewModel> Closed { get; } = new List<MvxViewModel>();
        public List<string> Toasts { get; } = new List<string>();
        public List<string> Alerts { get; } = new List<string>();
        public bool ConfirmAnswer { get; set; } = true;
        public string ScannedCode { get; set; }

        /// <summary>Builds a view model as the platform's loader does: Init with the values, then Start.</summary>
        public T Load<T>(object nav = null) where T : MvxViewModel
            => (T)new MvxViewModelLoader().LoadViewModel(new MvxViewModelRequest(typeof(T), nav));

        /// <summary>Runs a sync once the one a screen started has ended.</summary>
        public void Sync(string hotelId, SyncModes mode)
        {
            WaitUntil(() => !Hotels.IsSyncing);
            Hotels.Sync(hotelId, mode).Wait();
        }

        public static void WaitUntil(Func<bool> condition)
        {
            var until = DateTime.UtcNow.AddSeconds(20);
            while (!condition())
            {
                if (DateTime.UtcNow > until)
                    throw new TimeoutException("The condition was not met in time");
                Thread.Sleep(20);
            }
        }

        public bool ShowViewModel(MvxViewModelRequest request)
        {
            lock (Shown)
                Shown.Add(request);
            return true;
        }

        public bool RequestMainThreadAction(Action action)
        {
            action();
            return true;
        }

        public void RequestClose(MvxViewModel viewModel) => Closed.Add(viewModel);
        public void Show(string text) => Toasts.Add(text);
        public void ShowLong(string text) => Toasts.Add(text);

        public Task AlertAsync(string message, string title = null, string okText = "OK")
        {
            Alerts.Add(title + ": " + message);
            return Task.CompletedTask;
        }

        public Task<bool> ConfirmAsync(string message, string title = null, string okText = "OK", string cancelText = "Cancel")
            => Task.FromResult(ConfirmAnswer);

        public Task<BarCodeResult> ReadAsync()
            => Task.FromResult(new BarCodeResult { Success = ScannedCode != null, Code = ScannedCode });

        public TimeSpan PickedTime { get; set; }
        public void ShowTimePicker(string title, TimeSpan currentTime, Action<TimeSpan> successAction) => successAction(PickedTime);

        public Action<MvxTraceLevel, string, string> TraceAction { get; set; }
        public void Trace(MvxTraceLevel level, string tag, string message) => TraceAction?.Invoke(level, tag, message);

        public BluetoothMeterState GetState() => BluetoothMeterState.None;
        public void Connect(string deviceAddress) { }
        public void WriteLine(string s) { }
        public Task<string> Read() => Task.FromResult("");
    }
}
