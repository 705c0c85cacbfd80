using Android.Views;

namespace RalsaLix.Droid.Views
{
    public static class ViewExtensions
    {
        /// <summary>
        /// Density-independent pixels in the screen's pixels, rounded.
        /// </summary>
        public static int DipsToPixels(this View view, float dips)
        {
            return (int)(dips * view.Context.Resources.DisplayMetrics.Density + 0.5f);
        }
    }
}
