/*
 * Builds the room screen from its RoomViewModel as pages of a ViewPager. Each entry of
 * DynamicViewModels becomes a page shown by DynamicFragmentView, with that entry as its title and
 * view model, and CheckInViewModel adds a CheckInFragmentView page. MvxViewPagerFragmentAdapter
 * turns the list into pages through the support fragment manager. SubscribeEvents runs on every
 * resume, while UnsubscribeEvents runs only on destroy.
 */
using System.Collections.Generic;
using Android.App;
using Android.OS;
using Android.Support.V4.View;
using RalsaLix.Core.ViewModels;
using RalsaLix.Droid.Views.Adapters;

namespace RalsaLix.Droid.Views
{
    /// <summary>
    /// A room's survey: a page per tab of its template, then check in/out.
    /// </summary>
    [Activity(Label = "Room")]
    public class RoomView : BaseNavView<RoomViewModel>
    {
        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            SetContentView(Resource.Layout.RoomView);

            var fragments = new List<MvxViewPagerFragmentAdapter.FragmentInfo>();
            foreach (var tab in ViewModel.DynamicViewModels)
            {
                fragments.Add(new MvxViewPagerFragmentAdapter.FragmentInfo
                {
                    Title = tab.Title,
                    FragmentType = typeof(DynamicFragmentView),
                    ViewModel = tab
                });
            }
            // This page is appended after the loop, so check in/out is always the last page, and
            // it is the only page when the template has no tabs.
            fragments.Add(new MvxViewPagerFragmentAdapter.FragmentInfo
            {
                Title = ViewModel.CheckInViewModel.Title,
                FragmentType = typeof(CheckInFragmentView),
                ViewModel = ViewModel.CheckInViewModel
            });
            FindViewById<ViewPager>(Resource.Id.roomPages).Adapter = new MvxViewPagerFragmentAdapter(this, SupportFragmentManager, fragments);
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
