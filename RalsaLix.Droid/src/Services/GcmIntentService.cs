/*
 * Handles push messages delivered through the GCM client library. RunIntentInService is called
 * from the receiver; it lazily creates one shared partial wake lock, acquires it and restarts the
 * same intent aimed at this service. OnMessage takes the "message" extra, makes sure the MvvmCross
 * setup exists in this process, lets the hotel service turn the text into a Message, and posts it
 * as a notification. The other callbacks only log.
 */
using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Support.V4.App;
using Android.Util;
using Cirrious.CrossCore;
using Cirrious.MvvmCross.Droid.Platform;
using Gcm.Client;
using RalsaLix.Core.Services;
using Android.Gms.Gcm;
using TaskStackBuilder = Android.Support.V4.App.TaskStackBuilder;

namespace RalsaLix.Droid.Services
{
    [Service]
    public class GcmIntentService : GcmServiceBase
    {
        public const int NOTIFICATION_ID = 1;
        private NotificationManager mNotificationManager;
        Notification.Builder builder;

        static object LOCK = new object();
        const string WAKELOCK_KEY = "GCM_LIB";
        static PowerManager.WakeLock sWakeLock;

        public const string TAG = "RalsaLix";

        public static void RunIntentInService(Context context, Intent intent, System.Type classType)
        {
            lock (LOCK)
            {
                // The wake lock is created once under LOCK, so concurrent receivers share a single
                // instance; acquiring it happens outside the lock.
                if (sWakeLock == null)
                {
                    // This is called from BroadcastReceiver, there is no init.
                    var pm = PowerManager.FromContext(context);
                    sWakeLock = pm.NewWakeLock(WakeLockFlags.Partial, WAKELOCK_KEY);

                }
            }

            Log.Verbose(TAG, "Acquiring wakelock");
            sWakeLock.Acquire();

            // SetClass retargets the received broadcast intent at classType while keeping its
            // action and extras, so the service sees the original payload.
            intent.SetClass(context, classType);
            context.StartService(intent);
        }

        


        protected override void OnMessage(Context context, Intent intent)
        {
            Log.Info("mvx", "GcmIntentService: OnMessage: " + intent.Action);

            string message = intent.Extras.GetString("message");
            try
            {
                // The service may run without any activity having started, so the MvvmCross setup
                // is created and initialized here before Mvx.Resolve is used.
                var setup = (MvxAndroidSetupSingleton.EnsureSingletonAvailable(
                    ApplicationContext));
                setup.EnsureInitialized();
                var hotelService = Mvx.Resolve<IHotelService>();
                var msg = hotelService.AddMessageFromString(message);

                sendNotification(msg);
            }
            catch (Exception e)
            {
                // Any failure in setup, message parsing or notifying is only logged, and no
                // notification is shown.
                Log.Error("mvx", e.ToString());

            }
        }

        

        protected override void OnError(Context context, string errorId)
        {
            Log.Info(TAG, "OnError: " + errorId);
        }

        protected override void OnRegistered(Context context, string registrationId)
        {
            Log.Info(TAG, "OnRegistered: " + registrationId);
        }

        protected override void OnUnRegistered(Context context, string registrationId)
        {
            Log.Info(TAG, "OnUnRegistered: " + registrationId);
        }

        void sendNotification(Core.Models.Message msg)
        {
            mNotificationManager = (NotificationManager)
                GetSystemService(Context.NotificationService);

            var intent = new Intent(this, typeof(Views.MessagesView));
                PendingIntent contentIntent = PendingIntent.GetActivity(this, 0,
                    intent, 0);

            builder = new Notification.Builder(this)
            .SetAutoCancel(true)
            .SetPriority((int)NotificationPriority.High)
            .SetDefaults(NotificationDefaults.All)
            .SetContentTitle(msg.SenderName)
            .SetStyle(new Notification.BigTextStyle().BigText(msg.Text))
            .SetContentText(msg.Text)
            .SetSmallIcon(Resource.Drawable.logo_white)
            ;

            builder.SetContentIntent(contentIntent);

            // NOTIFICATION_ID is fixed, so each new message replaces the previous notification
            // instead of stacking. Tapping it opens MessagesView, and AutoCancel dismisses it.
            mNotificationManager.Notify(NOTIFICATION_ID, 
                builder.Build());

        }

        

    }

}
