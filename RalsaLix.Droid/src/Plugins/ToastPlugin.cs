/*
 * Shows short or long toast messages using the context supplied at construction; Show and ShowLong
 * differ only in how long the toast stays on screen.
 */
using Android.Content;
using Android.Widget;
using RalsaLix.Core.Plugins;
using Java.Lang;

namespace RalsaLix.Droid.Plugins
{
    public class ToastPlugin : IToastPlugin
    {
        private readonly Context _context;

        public ToastPlugin(Context context)
        {
            _context = context;
        }

        public void Show(string text)
        {
            Toast.MakeText(_context, text, ToastLength.Short).Show();
        }

        public void ShowLong(string text)
        {
            Toast.MakeText(_context, text, ToastLength.Long).Show();
        }
    }
}
