/*
 * Hosts a swipeable set of five debug pages. OnCreate loads the layout, and OnPostCreate fills the
 * ViewPager once that layout exists. Each page is a FragmentInfo that pairs a title, a fragment
 * class and a view model created directly here. The list goes to an MvxViewPagerFragmentAdapter
 * that shares the support fragment manager. Pages appear in the order they are added to the list.
 */
using System.Collections.Generic;
using Android.App;
using Android.Content.PM;
using Android.OS;
using RalsaLix.Droid.Views.Adapters;
using RalsaLix.Core.ViewModels;
using RalsaLix.Droid.Views.Fragments;
using Android.Support.V4.View;
using Android.Support.V7.App;

namespace RalsaLix.Droid.Views {
    [Activity(Label = "Debug")]
    public class DebugView : BaseView<DebugViewModel> {

       
        protected override void OnCreate(Bundle bundle) {
            base.OnCreate(bundle);

            // This layout must be set here, before OnPostCreate runs, so that FindViewById can
            // locate the pager there.
            SetContentView(Resource.Layout.debug);
        }

        protected override void OnPostCreate(Bundle bundle) {
            base.OnPostCreate(bundle);


            //Setup navigation actionbar
            SupportActionBar.SetDisplayHomeAsUpEnabled(true);

            // The order of Add calls sets the page order: status, log, room changes, room photos,
            // channel scans.
            var fragments = new List<MvxViewPagerFragmentAdapter.FragmentInfo>();

            var statusFragment = new MvxViewPagerFragmentAdapter.FragmentInfo {
                Title = "Debug Status",
                FragmentType = typeof(DebugStatusView),
                ViewModel = new DebugStatusViewModel()
            }; fragments.Add(statusFragment);
            var logFragment = new MvxViewPagerFragmentAdapter.FragmentInfo {
                Title = "Debug Log",
                FragmentType = typeof(DebugLogView),
                ViewModel = new DebugLogViewModel()
            }; fragments.Add(logFragment);
            var roomChangeFragment = new MvxViewPagerFragmentAdapter.FragmentInfo {
                Title = "Room Changes",
                FragmentType = typeof(DebugRoomChangeView),
                ViewModel = new DebugRoomChangeViewModel()
            }; fragments.Add(roomChangeFragment);
            var roomPhotosFragment = new MvxViewPagerFragmentAdapter.FragmentInfo {
                Title = "Room Photos",
                FragmentType = typeof(DebugRoomPhotosView),
                ViewModel = new DebugRoomPhotosViewModel()
            }; fragments.Add(roomPhotosFragment);
            var updatesFragment = new MvxViewPagerFragmentAdapter.FragmentInfo {
                Title = "Channel Scans",
                FragmentType = typeof(DebugChannelScanView),
                ViewModel = new DebugChannelScanViewModel()
            }; fragments.Add(updatesFragment);

            // The adapter builds each fragment from its FragmentType and attaches the paired
            // ViewModel instance. It creates them through the support fragment manager.
            var pagerAdapter = new MvxViewPagerFragmentAdapter(this, SupportFragmentManager, fragments);
            // FindViewById returns null if the layout has no debugPages view, and the next line
            // would then throw.
            var viewPager = FindViewById<ViewPager>(Resource.Id.debugPages);
            viewPager.Adapter = pagerAdapter;
        }
    }
}
