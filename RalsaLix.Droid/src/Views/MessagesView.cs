/*
 * Drives the messages screen, which has a nav-drawer entry and a refresh action whose spinner
 * follows the hotel service's sync flag. While the activity is resumed, it registers a receiver
 * for push messages. That receiver hands each message text to IHotelService and aborts the ordered
 * broadcast, so lower-priority receivers do not also handle it. Registration in OnResume and
 * removal in OnPause must stay paired.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Util;
using Android.Views;
using Android.Widget;
using Cirrious.CrossCore;
using Cirrious.MvvmCross.Binding.BindingContext;
using RalsaLix.Core.ViewModels;
using RalsaLix.Core.Services;

namespace RalsaLix.Droid.Views
{
    [Activity(Label = "Messages", WindowSoftInputMode = SoftInput.AdjustResize)]
    public class MessagesView : BaseNavView<MessagesViewModel>
    {
        private RefreshActionButtonWrapper _refreshWrapper;

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            //Should not animate
            OverridePendingTransition(0, 0);


            SetContentView(Resource.Layout.MessagesView);
        }

        protected override NavDrawerItem GetSelfNavDrawerItem()
        {
            // Tells the base nav view which drawer entry belongs to this screen.
            return NavDrawerItem.Messages;
        }

        protected override void OnResume()
        {
            Mvx.Trace("Messages: OnResume");

            base.OnResume();

            //Steal focus from edit text
            FindViewById<LinearLayout>(Resource.Id.messageView).RequestFocus();

            //Register Broadcast receiver
            var msgFilter = new IntentFilter("com.google.android.c2dm.intent.RECEIVE") { Priority = 2 };
            // Only senders that hold the given permission can deliver to this receiver.
            RegisterReceiver(_onNotice, msgFilter, "com.google.android.c2dm.permission.SEND", null);
        }

        protected override void OnPause()
        {
            Mvx.Trace("Messages: OnPause");

            base.OnPause();

            //Unregister broadcast receiver
            UnregisterReceiver(_onNotice);
        }

        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            Mvx.Trace("Messages: OnCreateOptionsMenu");

            MenuInflater.Inflate(Resource.Menu.messages, menu);

            // The wrapper needs the inflated menu, so it and its binding are created here rather
            // than in OnCreate.
            _refreshWrapper = new RefreshActionButtonWrapper(menu);

            var set = this.CreateBindingSet<MessagesView, MessagesViewModel>();
            set.Bind(_refreshWrapper)
                .For(wrapper => wrapper.IsSyncing)
                .To(vm => vm.HotelService.IsSyncing);

            set.Apply();

            return true;
        }

        
        /// <summary>
        /// A single readonly instance lets the same object be registered and unregistered across
        /// resume and pause.
        /// </summary>
        private readonly MyBroadcastReceiver _onNotice = new MyBroadcastReceiver();

        private class MyBroadcastReceiver : BroadcastReceiver
        {
            public override void OnReceive(Context context, Intent intent)
            {
                //Got message from server
                Log.Verbose("RalsaLix", "OnReceive Activity: " + intent.Action);

                // Reads the text from the message extra of the intent.
                var message = intent.Extras.GetString("message");

                //Save into Messages
                Mvx.Resolve<IHotelService>().AddMessageFromString(message);
                
                //Stop this from propagating further
                InvokeAbortBroadcast();
            }
        }
    }
}
