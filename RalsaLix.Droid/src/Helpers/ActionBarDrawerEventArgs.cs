/*
 * Carries drawer callback data; each raise fills only the fields its callback supplies and leaves
 * the rest at their defaults.
 */
using System;
using Android.Support.V7.App;
using Android.Views;

namespace RalsaLix.Droid.Helpers
{
    public class ActionBarDrawerEventArgs : EventArgs
    {
        public View DrawerView { get; set; }
        public float SlideOffset { get; set; }
        public int NewState { get; set; }
    }
}
