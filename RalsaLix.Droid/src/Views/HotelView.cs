using Android.App;
using Android.OS;
using Android.Widget;
using Cirrious.CrossCore;
using Cirrious.MvvmCross.Plugins.Messenger;
using RalsaLix.Core.ViewModels;

namespace RalsaLix.Droid.Views
{
    [Activity(Label = "Rooms")]
    public class HotelView : BaseNavView<HotelViewModel>
    {
        private MvxSubscriptionToken _tokenCurrentFloor;

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            SetContentView(Resource.Layout.HotelView);
            // A spinner keeps its position when its items change, so the floor list is pointed at
            // the current floor each time the view model names it.
            _tokenCurrentFloor = Mvx.Resolve<IMvxMessenger>().SubscribeOnMainThread<CurrentFloorChanged>(
                message => FindViewById<Spinner>(Resource.Id.floors).SetSelection(message.Index));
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
            Mvx.Resolve<IMvxMessenger>().Unsubscribe<CurrentFloorChanged>(_tokenCurrentFloor);
        }
    }
}
