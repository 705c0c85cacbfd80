/*
 * Chooses the first screen at launch. If no host is stored, it first saves a default host. A
 * signed-in user goes to the hotel screen when a current hotel id is saved, or to home otherwise.
 * Anyone not signed in goes to sign-in.
 */
using Cirrious.CrossCore;
using Cirrious.MvvmCross.ViewModels;
using RalsaLix.Core.Helpers;
using RalsaLix.Core.Services;
using RalsaLix.Core.ViewModels;

namespace RalsaLix.Core
{
  public class AppStart : MvxNavigatingObject, IMvxAppStart
  {
    public void Start(object hint = null)
    {
      Mvx.Trace("AppStart: Start");

      // DEFAULT TO OUR API
      if(string.IsNullOrEmpty(AppSettings.Instance.Host))
        AppSettings.Instance.Host = "svc.example";

      Mvx.Trace("Server="+AppSettings.Instance.Server);

      if(Mvx.Resolve<ISigninService>().IsSignedIn)
      {
        if (string.IsNullOrEmpty(AppSettings.Instance.CurrentHotelId))
          ShowViewModel<HomeViewModel>();
        else
          ShowViewModel<HotelViewModel>();
      }
      else
        ShowViewModel<SigninViewModel>();
    }
  }
}
