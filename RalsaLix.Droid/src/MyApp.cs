using System;
using Android.App;
using Android.OS;
using Android.Runtime;
using Android.Util;
using RalsaLix.Core.Services;
using Com.Example.Disablemenukey;

namespace RalsaLix.Droid
{
    [Application(Debuggable = false)]
    public class MyApp : Application
    {
        /// <summary>
        /// Xamarin.Android requires this constructor to wrap an existing Java instance of the
        /// application when the runtime creates it.
        /// </summary>
        public MyApp(IntPtr javaReference, JniHandleOwnership transfer)
            : base(javaReference, transfer)
        {
        }

        public override void OnCreate()
        {
            base.OnCreate();

            new MenuKeyDisabler().GetOverflowMenu(this);

            var prefs = Android.Preferences.PreferenceManager.GetDefaultSharedPreferences(this);
            var prefEditor = prefs.Edit();
            // The flag is reset on every process start, so it is false until something sets it
            // again.
            prefEditor.PutBoolean("initialized", false);
            prefEditor.Commit();

            AppDomain.CurrentDomain.UnhandledException += CurrentDomainOnUnhandledException;
            // This hook covers exceptions raised through the Android runtime, while the AppDomain
            // hook covers other managed ones.
            AndroidEnvironment.UnhandledExceptionRaiser += MyApp_UnhandledExceptionHandler;
        }


        private async void CurrentDomainOnUnhandledException(object sender, UnhandledExceptionEventArgs args)
        {
            LogError((Exception) args.ExceptionObject);
        }

        private async void MyApp_UnhandledExceptionHandler(object sender, RaiseThrowableEventArgs e)
        {
            LogError(e.Exception);
        }

        private async void LogError(Exception e)
        {
            Cirrious.CrossCore.Mvx.Error(e.ToString());
            
            // Resolving or using the service may fail; that failure is only logged. The error is
            // not thrown again: it is already unhandled, and a rethrow from this async void method
            // would reach the main loop as a new one, logged and uploaded again.
            try
            {
                var hotelService = Cirrious.CrossCore.Mvx.Resolve<IHotelService>();
                hotelService.LogError(e);
                hotelService.UploadError(e, null);
            }
            catch (Exception ex)
            {
                Cirrious.CrossCore.Mvx.Error(ex.ToString());
            }
        }

        protected override void Dispose(bool disposing)
        {
            AndroidEnvironment.UnhandledExceptionRaiser -= MyApp_UnhandledExceptionHandler;
            AppDomain.CurrentDomain.UnhandledException -= CurrentDomainOnUnhandledException;
            base.Dispose(disposing);
        }
    }
}
