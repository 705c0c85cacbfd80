/*
 * Shows the TechsView layout for a TechsViewModel and reports NavDrawerItem.TechList as this
 * screen's own entry in the navigation drawer.
 */
using Android.App;
using Android.OS;
using RalsaLix.Core.ViewModels;

namespace RalsaLix.Droid.Views
{
    [Activity(Label = "Techs")]
    public class TechsView : BaseNavView<TechsViewModel>
    {
        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            SetContentView(Resource.Layout.TechsView);
        }

        protected override NavDrawerItem GetSelfNavDrawerItem()
        {
            return NavDrawerItem.TechList;
        }
    }
}
