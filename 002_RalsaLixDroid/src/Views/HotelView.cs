using Android.App;
using Android.OS;
using RalsaLix.Core.ViewModels;

namespace RalsaLix.Droid.Views
{
    [Activity(Label = "Rooms")]
    public class HotelView : BaseNavView<HotelViewModel>
    {
        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            SetContentView(Resource.Layout.HotelView);
        }

        protected override NavDrawerItem GetSelfNavDrawerItem()
        {
            return NavDrawerItem.RoomList;
        }

        /// <summary>
        /// HotelViewModel has no Start: it loads, and syncs, each time the screen comes back.
        /// </summary>
        protected override void OnResume()
        {
            base.OnResume();
            ViewModel.SubscribeEvents();
            ViewModel.Resume();
        }

        /// <summary>
        /// Subscribed until the screen goes, so changes made on a screen above it still arrive.
        /// </summary>
        protected override void OnDestroy()
        {
            base.OnDestroy();
            ViewModel.UnsubscribeEvents();
        }
    }
}
