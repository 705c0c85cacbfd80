/*
 * Android start-up for MvvmCross. It creates the core App, supplies DebugTrace as the trace, and
 * in InitializeLastChance registers Android implementations of the services the core resolves,
 * before calling the base. It also adds two named value converters on top of the base set.
 */
using Acr.MvvmCross.Plugins.BarCodeScanner;
using Acr.MvvmCross.Plugins.BarCodeScanner.Droid;
using Acr.MvvmCross.Plugins.UserDialogs;
using Acr.MvvmCross.Plugins.UserDialogs.Droid;
using Android.Content;
using Cirrious.CrossCore;
using Cirrious.CrossCore.Platform;
using Cirrious.MvvmCross.Binding.Binders;
using Cirrious.MvvmCross.Community.Plugins.Sqlite;
using Cirrious.MvvmCross.Community.Plugins.Sqlite.Droid;
using Cirrious.MvvmCross.Droid.Platform;
using Cirrious.MvvmCross.Plugins.File;
using Cirrious.MvvmCross.Plugins.File.Droid;
using Cirrious.MvvmCross.Plugins.Messenger;
using Cirrious.MvvmCross.Plugins.PictureChooser;
using Cirrious.MvvmCross.Plugins.PictureChooser.Droid;
using Cirrious.MvvmCross.ViewModels;
using RalsaLix.Core;
using RalsaLix.Core.Interfaces;
using RalsaLix.Core.Plugins;
using RalsaLix.Core.Services;
using RalsaLix.Droid.Plugins;
using RalsaLix.Droid.Services;

namespace RalsaLix.Droid
{
    public class Setup : MvxAndroidSetup
    {
        public Setup(Context applicationContext)
            : base(applicationContext)
        {
        }

        protected override MvxApplication CreateApp()
        {
            return new App();
        }

        protected override IMvxTrace CreateDebugTrace()
        {
            return new DebugTrace();
        }

        protected override void InitializeLastChance()
        {
            // The instance CreateDebugTrace returned is registered again under IDebugTrace, so
            // core code can set TraceAction on that same trace; the cast holds only while
            // CreateDebugTrace returns a DebugTrace.
            Mvx.RegisterSingleton<IDebugTrace>((DebugTrace)Mvx.Resolve<IMvxTrace>());
            Mvx.RegisterSingleton<IMvxMessenger>(new MvxMessengerHub());
            Mvx.RegisterSingleton<IMvxFileStore>(new MvxAndroidFileStore());
            Mvx.RegisterSingleton<ISQLiteConnectionFactory>(new MvxDroidSQLiteConnectionFactory());
            Mvx.RegisterSingleton<IMvxPictureChooserTask>(new MvxPictureChooserTask());
            Mvx.RegisterSingleton<IBarCodeScanner>(new DroidBarCodeScanner());
            Mvx.RegisterSingleton<IUserDialogService>(new DroidUserDialogService());
            Mvx.RegisterSingleton<IToastPlugin>(new ToastPlugin(ApplicationContext));
            Mvx.RegisterSingleton<IDialogPlugin>(new DialogPlugin());
            Mvx.RegisterSingleton<IVersionPlugin>(new VersionPlugin(ApplicationContext));
            Mvx.RegisterSingleton<ILogReader>(new LogReader());
            // Registered through a factory, so the Bluetooth service is created when first
            // resolved and not during start-up.
            Mvx.RegisterSingleton<IBluetoothMeterService>(() => new BluetoothMeterService(ApplicationContext));
            Mvx.RegisterSingleton<IViewModelCloser>(new ViewModelCloser());
            base.InitializeLastChance();
        }

        protected override void FillValueConverters(IMvxValueConverterRegistry registry)
        {
            base.FillValueConverters(registry);
            // AddOrOverwrite lets these names replace any converter of the same name that the base
            // registered; bindings refer to them by these names.
            registry.AddOrOverwrite("CommandToMessage", new CommandToMessageValueConverter());
            registry.AddOrOverwrite("QrCodeCleaner", new QrCodeCleanerValueConverter());
        }
    }
}
