/*
 * Receives GCM message, registration-callback, retry and boot-completed broadcasts and forwards
 * every one of them to GcmIntentService, which holds a wake lock and does the work in a service.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Util;
using Gcm.Client;

namespace RalsaLix.Droid.Services
{
    [BroadcastReceiver(Permission = Gcm.Client.Constants.PERMISSION_GCM_INTENTS)]
    [IntentFilter(
    new string[] { Gcm.Client.Constants.INTENT_FROM_GCM_MESSAGE },
    Categories = new string[] { "com.solvonia.selvarix.hotel" })]
    [IntentFilter(
    new string[] { Gcm.Client.Constants.INTENT_FROM_GCM_REGISTRATION_CALLBACK },
    Categories = new string[] { "com.solvonia.selvarix.hotel" })]
    [IntentFilter(
    new string[] { "com.google.android.gcm.intent.RETRY" },
    Categories = new string[] { "com.solvonia.selvarix.hotel" })]
    [IntentFilter(
    new string[] { Intent.ActionBootCompleted },
    Categories = new string[] { "com.solvonia.selvarix.hotel" })]
    public class GcmBroadcastReceiver : BroadcastReceiver
    {
        public const string TAG = "RalsaLix";

        public override void OnReceive(Context context, Intent intent)
        {
            Android.Util.Log.Info(TAG, "GcmBroadcastReceiver OnReceive: " + intent.Action);

            // The work is handed off because the receiver returns right away. RunIntentInService
            // acquires the wake lock before starting the service, so the device stays awake in the
            // meantime.
            GcmIntentService.RunIntentInService(context, intent, typeof(GcmIntentService));
            SetResult(Result.Ok, null, null);
        }
    }
}
