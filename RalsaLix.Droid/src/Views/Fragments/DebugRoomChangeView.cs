/*
 * Shows the room-change debug page. It calls Subscribe on its view model in OnResume and
 * Unsubscribe in OnStop, so the view model gets updates only between those two calls.
 */
using System;
using Android.Views;
using RalsaLix.Core.ViewModels;
using Cirrious.MvvmCross.Droid.Fragging.Fragments;
using Cirrious.MvvmCross.Binding.Droid.BindingContext;
using Android.Runtime;

namespace RalsaLix.Droid.Views.Fragments {

    [Register("selvarix.hotel.droid.views.fragments.DebugRoomChangeView")]
    public class DebugRoomChangeView : MyMvxFragment<DebugRoomChangeViewModel> {
        public override Android.Views.View OnCreateView(LayoutInflater inflater, ViewGroup container, Android.OS.Bundle savedInstanceState) {
            this.EnsureBindingContextIsSet(inflater);

            // false means the fragment manager attaches the returned view, not the inflater.
            var view = this.BindingInflate(Resource.Layout.debugroomchange, container, false);

            return view;
        }

        public override void OnResume() {
            base.OnResume();

            // This runs on every resume, not only the first one.
            ViewModel.Subscribe();
        }

        public override void OnStop() {
            base.OnStop();

            ViewModel.Unsubscribe();
        }
    }
}
