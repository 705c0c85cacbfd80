/*
 * Launcher activity that shows the SplashScreen layout while MvvmCross sets up; NoHistory keeps it
 * off the back stack.
 */
using Android.App;
using Cirrious.MvvmCross.Droid.Views;

namespace RalsaLix.Droid.Views
{
    [Activity(Label = "RalsaLix", MainLauncher = true, NoHistory = true)]
    public class SplashScreen : MvxSplashScreenActivity
    {
        public SplashScreen()
            : base(Resource.Layout.SplashScreen)
        {
        }
    }
}
