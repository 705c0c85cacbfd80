// Stand-in for Android.App's dialogs, notifications and pending intents, and Android.Widget's
// Toast: each is shown by the host (AndroidHost's lists), nothing is drawn.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Views;
using Android.Widget;

namespace Android.App
{
    public class Dialog : Java.Lang.Object
    {
        public Dialog(Context context)
        {
        }

        public string Title { get; set; }
        public string Message { get; set; }
        public View View { get; set; }
        /// <summary>Button texts with what pressing each does.</summary>
        public List<KeyValuePair<string, Action>> Buttons { get; } = new List<KeyValuePair<string, Action>>();
        public string PositiveButton { get; set; }

        public void Show() => AndroidHost.RunOnMainThread(() => AndroidHost.Dialogs.Add(this));

        public void Dismiss() => AndroidHost.Dialogs.Remove(this);

        /// <summary>Presses the button with that text; "HH:MM" sets the dialog's time picker and presses its positive button.</summary>
        public bool Answer(string text)
        {
            var picker = View?.Descendants().OfType<TimePicker>().FirstOrDefault();
            if (picker != null && TimeSpan.TryParse(text, out var time))
            {
                picker.CurrentHour = (Java.Lang.Integer)time.Hours;
                picker.CurrentMinute = (Java.Lang.Integer)time.Minutes;
                text = PositiveButton;
            }
            var button = Buttons.FirstOrDefault(b => string.Equals(b.Key, text, StringComparison.OrdinalIgnoreCase));
            if (button.Key == null)
                return false;
            Dismiss();
            button.Value();
            return true;
        }
    }

    public class AlertDialog : Dialog
    {
        private AlertDialog(Context context) : base(context)
        {
        }

        public class Builder : Java.Lang.Object
        {
            private readonly AlertDialog _dialog;

            public Builder(Context context)
            {
                _dialog = new AlertDialog(context);
            }

            public Builder SetTitle(string title)
            {
                _dialog.Title = title;
                return this;
            }

            public Builder SetMessage(string message)
            {
                _dialog.Message = message;
                return this;
            }

            public Builder SetView(View view)
            {
                _dialog.View = view;
                return this;
            }

            public Builder SetPositiveButton(string text, EventHandler<DialogClickEventArgs> handler)
            {
                _dialog.PositiveButton = text;
                return Button(text, handler);
            }

            public Builder SetNegativeButton(string text, EventHandler<DialogClickEventArgs> handler) => Button(text, handler);
            public Builder SetNeutralButton(string text, EventHandler<DialogClickEventArgs> handler) => Button(text, handler);

            private Builder Button(string text, EventHandler<DialogClickEventArgs> handler)
            {
                _dialog.Buttons.Add(new KeyValuePair<string, Action>(text, () => handler(_dialog, new DialogClickEventArgs())));
                return this;
            }

            /// <summary>
            /// This stub hands back the same dialog on every call, whereas Android's Create makes a
            /// new dialog each time.
            /// </summary>
            public AlertDialog Create() => _dialog;
        }
    }

    public class DialogClickEventArgs : EventArgs
    {
    }

    public enum NotificationPriority
    {
        Default = 0,
        High = 1
    }

    [Flags]
    public enum NotificationDefaults
    {
        All = -1
    }

    public class Notification : Java.Lang.Object
    {
        public string Title { get; set; }
        public string Text { get; set; }
        public int ProgressMax { get; set; }
        public int Progress { get; set; }
        public PendingIntent ContentIntent { get; set; }

        public class BigTextStyle : Java.Lang.Object
        {
            public BigTextStyle BigText(string text) => this;
        }

        public class Builder : Java.Lang.Object
        {
            private readonly Notification _notification = new Notification();

            public Builder(Context context)
            {
            }

            public Builder SetContentTitle(string title)
            {
                _notification.Title = title;
                return this;
            }

            public Builder SetContentText(string text)
            {
                _notification.Text = text;
                return this;
            }

            /// <summary>
            /// The indeterminate flag is dropped here, while Android shows an indeterminate bar
            /// when it is true.
            /// </summary>
            public Builder SetProgress(int max, int progress, bool indeterminate)
            {
                _notification.ProgressMax = max;
                _notification.Progress = progress;
                return this;
            }

            public Builder SetContentIntent(PendingIntent intent)
            {
                _notification.ContentIntent = intent;
                return this;
            }

            /// <summary>
            /// These keep nothing in this stub, so style, icon, auto-cancel, priority and defaults
            /// never reach the built notification, while Android's builder applies each one.
            /// </summary>
            public Builder SetStyle(BigTextStyle style) => this;
            public Builder SetSmallIcon(int icon) => this;
            public Builder SetAutoCancel(bool autoCancel) => this;
            public Builder SetPriority(int priority) => this;
            public Builder SetDefaults(NotificationDefaults defaults) => this;

            public Notification Build() => _notification;
        }
    }

    public class NotificationManager : Java.Lang.Object
    {
        public void Notify(int id, Notification notification)
        {
            lock (AndroidHost.Notifications)
                AndroidHost.Notifications[id] = notification;
        }
    }

    public class PendingIntent : Java.Lang.Object
    {
        private PendingIntent(Intent intent)
        {
            Intent = intent;
        }

        public Intent Intent { get; private set; }

        /// <summary>
        /// This stub ignores the request code and flags and gives a new pending intent on each
        /// call. Android uses them to match and update an existing one.
        /// </summary>
        public static PendingIntent GetActivity(Context context, int requestCode, Intent intent, int flags) => new PendingIntent(intent);

        /// <summary>What tapping the notification does: starts the activity.</summary>
        public void Send() => AndroidHost.Application.StartActivity(Intent);
    }
}

namespace Android.Widget
{
    public enum ToastLength
    {
        Short,
        Long
    }

    public class Toast : Java.Lang.Object
    {
        private string _text;

        /// <summary>
        /// The context and duration are ignored, and Show only records the text. Android shows the
        /// toast for a short or long time.
        /// </summary>
        public static Toast MakeText(Context context, string text, ToastLength duration) => new Toast { _text = text };

        public void Show()
        {
            lock (Android.App.AndroidHost.Toasts)
                Android.App.AndroidHost.Toasts.Add(_text);
        }
    }
}
