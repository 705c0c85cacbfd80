using Android.App;
using Android.OS;
using RalsaLix.Core.ViewModels;

namespace RalsaLix.Droid.Views
{
    [Activity(Label = "Daily Report")]
    public class DailyReportView : BaseNavView<DailyReportViewModel>
    {
        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            SetContentView(Resource.Layout.DailyReportView);
        }

        protected override NavDrawerItem GetSelfNavDrawerItem()
        {
            return NavDrawerItem.DailyNotes;
        }

        protected override void OnResume()
        {
            base.OnResume();
            ViewModel.SubscribeEvents();
        }

        /// <summary>
        /// Subscribed until the screen goes, so changes made on a screen above it still arrive.
        /// </summary>
        protected override void OnDestroy()
        {
            base.OnDestroy();
            ViewModel.UnsubscribeEvents();
        }
    }
}
