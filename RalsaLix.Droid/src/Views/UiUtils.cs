using Android.Content;
using Android.OS;
using Android.Util;
using Android.Views;

namespace RalsaLix.Droid.Views
{
    /// <summary>
    /// Helpers for views in the navigation drawer.
    /// </summary>
    public class UiUtils
    {
        /**
         * Marks a view as to be ignored by Accessibility.
         *
         * We do not want TalkBack to announce the titles or icons or
         * any other elements of the navigation drawer.
         */
        public static void SetAccessibilityIgnore(View view)
        {
            view.Clickable = false;
            view.Focusable = false;
            view.ContentDescription = "";
            // ImportantForAccessibility exists only from API 16 (Jelly Bean). Older versions get
            // only the clickable, focusable and description changes.
            if (Build.VERSION.SdkInt >= BuildVersionCodes.JellyBean)
            {
                view.ImportantForAccessibility = ImportantForAccessibility.No;
            }
        }
    }
}
