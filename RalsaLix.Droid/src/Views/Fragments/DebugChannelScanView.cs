/*
 * Shows the channel-scan debug page, bound to its view model. It calls Subscribe each time the
 * fragment resumes and Unsubscribe when it stops, so updates arrive only while the page is on
 * screen.
 */
using System;
using Android.Views;
using RalsaLix.Core.ViewModels;
using Cirrious.MvvmCross.Droid.Fragging.Fragments;
using Cirrious.MvvmCross.Binding.Droid.BindingContext;
using Android.Runtime;

namespace RalsaLix.Droid.Views.Fragments {
    
    [Register("selvarix.hotel.droid.views.fragments.DebugChannelScanView")]
    public class DebugChannelScanView : MyMvxFragment<DebugChannelScanViewModel> {
        public override Android.Views.View OnCreateView(LayoutInflater inflater, ViewGroup container, Android.OS.Bundle savedInstanceState) {
            // This must run before BindingInflate so the inflated bindings find the fragment's
            // ViewModel.
            this.EnsureBindingContextIsSet(inflater);

            // The final false leaves attaching the view to the fragment manager.
            var view = this.BindingInflate(Resource.Layout.debugchannelscan, container, false);

            return view;
        }

        public override void OnResume() {
            base.OnResume();

            ViewModel.Subscribe();
        }

        public override void OnStop() {
            base.OnStop();

            ViewModel.Unsubscribe();
        }
    }
}
