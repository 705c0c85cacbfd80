/*
 * Shows the sign-in screen with an options menu from the empty menu resource. Releasing the Enter
 * key runs the view model's SigninCommand.
 */
using Android.App;
using Android.OS;
using Android.Provider;
using Android.Views;
using Cirrious.CrossCore;
using RalsaLix.Core.ViewModels;

namespace RalsaLix.Droid.Views
{
    [Activity(Label = "Sign in")]
    public class SigninView : BaseView<SigninViewModel>
    {
        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            SetContentView(Resource.Layout.SigninView);

            Settings.Secure.GetString(ContentResolver, Settings.Secure.AndroidId);
        }

        public override bool OnKeyUp(Keycode keyCode, KeyEvent e)
        {
            // Enter is consumed here so the sign-in command runs. All other keys go to the base
            // handling.
            if (keyCode == Keycode.Enter)
            {
                Signin();
                return true;
            }
            return base.OnKeyUp(keyCode, e);
        }

        void Signin()
        {
            // The command is executed with a null parameter.
            ViewModel.SigninCommand.Execute(null);
        }

        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            MenuInflater.Inflate(Resource.Menu.empty, menu);
            // Returning true lets the inflated menu be shown.
            return true;
        }
    }
}
