// Stand-in for Google Play Services (Android.Gms.Common, Android.Gms.Gcm) and the GCM client
// library (Gcm.Client): Play Services are present, registration gives an id, and the push
// service's intents reach GcmServiceBase's handlers by their action, off the main thread.
using System;
using System.Threading.Tasks;
using Android.App;
using Android.Content;

namespace Android.Gms.Common
{
    public static class ConnectionResult
    {
        public const int Success = 0;
    }

    public static class GooglePlayServicesUtil
    {
        /// <summary>
        /// Reports Success on every device, while Play Services reports a missing or outdated
        /// install.
        /// </summary>
        public static int IsGooglePlayServicesAvailable(Context context) => ConnectionResult.Success;

        public static bool IsUserRecoverableError(int errorCode) => false;

        /// <summary>
        /// The error code is ignored here, while Play Services builds a dialog that explains the
        /// given error.
        /// </summary>
        public static Dialog GetErrorDialog(int errorCode, Activity activity, int requestCode) => new Dialog(activity);
    }
}

namespace Android.Gms.Gcm
{
    public class GoogleCloudMessaging : Java.Lang.Object
    {
        private readonly Context _context;

        private GoogleCloudMessaging(Context context)
        {
            _context = context;
        }

        public static GoogleCloudMessaging GetInstance(Context context) => new GoogleCloudMessaging(context);

        /// <summary>The registration id the push service gives this installation of the app.</summary>
        public string Register(params string[] senderIds)
            => "gcm-" + _context.PackageName + "-" + Android.Provider.Settings.Secure.GetString(_context.ContentResolver, Android.Provider.Settings.Secure.AndroidId);
    }
}

namespace Gcm.Client
{
    public static class Constants
    {
        public const string PERMISSION_GCM_INTENTS = "com.google.android.c2dm.permission.SEND";
        public const string INTENT_FROM_GCM_MESSAGE = "com.google.android.c2dm.intent.RECEIVE";
        public const string INTENT_FROM_GCM_REGISTRATION_CALLBACK = "com.google.android.c2dm.intent.REGISTRATION";
    }

    public abstract class GcmServiceBase : Service
    {
        /// <summary>
        /// The sender ids are ignored here.
        /// </summary>
        protected GcmServiceBase(params string[] senderIds)
        {
        }

        public override StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId)
        {
            AndroidHost.BeginWork();
            Task.Run(() =>
            {
                try
                {
                    Handle(intent);
                }
                finally
                {
                    AndroidHost.EndWork();
                }
            });
            return StartCommandResult.NotSticky;
        }

        private void Handle(Intent intent)
        {
            if (intent.Action == Constants.INTENT_FROM_GCM_MESSAGE)
                OnMessage(ApplicationContext, intent);
            else if (intent.Extras.GetString("error") != null)
                OnError(ApplicationContext, intent.Extras.GetString("error"));
            else if (intent.Extras.GetString("unregistered") != null)
                OnUnRegistered(ApplicationContext, intent.Extras.GetString("unregistered"));
            else if (intent.Action == Constants.INTENT_FROM_GCM_REGISTRATION_CALLBACK)
                OnRegistered(ApplicationContext, intent.Extras.GetString("registration_id"));
        }

        protected abstract void OnMessage(Context context, Intent intent);
        protected abstract void OnError(Context context, string errorId);
        protected abstract void OnRegistered(Context context, string registrationId);
        protected abstract void OnUnRegistered(Context context, string registrationId);
    }
}

namespace SignaturePad
{
    /// <summary>Stand-in for the SignaturePad view: the host's typing draws a stroke; nothing is rendered.</summary>
    public class SignaturePadView : Android.Widget.RelativeLayout
    {
        public SignaturePadView(Context context) : base(context)
        {
            Caption = new Android.Widget.TextView(context);
            SignaturePrompt = new Android.Widget.TextView(context);
            BackgroundImageView = new Android.Widget.ImageView(context);
        }

        public Android.Widget.TextView Caption { get; private set; }
        public Android.Widget.TextView SignaturePrompt { get; private set; }
        public Android.Widget.ImageView BackgroundImageView { get; private set; }
        public Android.Graphics.Color BackgroundColor { get; set; }
        public Android.Graphics.Color StrokeColor { get; set; }
        public float StrokeWidth { get; set; }
        public int Strokes { get; private set; }
        public bool IsBlank => Strokes == 0;

        public void DrawStroke() => Strokes++;

        /// <summary>
        /// Returns a blank 600x200 bitmap whatever the arguments, while SignaturePad draws the
        /// strokes in the given colours.
        /// </summary>
        public Android.Graphics.Bitmap GetImage(Android.Graphics.Color strokeColor, Android.Graphics.Color fillColor, bool shouldCrop, bool keepAspectRatio)
            => new Android.Graphics.Bitmap(600, 200);
    }
}

namespace Com.Example.Disablemenukey
{
    /// <summary>Stand-in for the menu-key library: the overflow menu is always there here.</summary>
    public class MenuKeyDisabler : Java.Lang.Object
    {
        public void GetOverflowMenu(Context context)
        {
        }
    }
}
