/*
 * Inflates the debug status layout with bindings to DebugStatusViewModel, without subscribing to
 * anything.
 */
using Android.OS;
using Android.Views;
using RalsaLix.Core.ViewModels;
using Cirrious.MvvmCross.Droid.Fragging.Fragments;
using Cirrious.MvvmCross.Binding.Droid.BindingContext;
using Android.Runtime;

namespace RalsaLix.Droid.Views.Fragments {
    [Register("selvarix.hotel.droid.views.fragments.DebugStatusView")]
    public class DebugStatusView : MyMvxFragment<DebugStatusViewModel> {
        public override Android.Views.View OnCreateView(LayoutInflater inflater, ViewGroup container, Android.OS.Bundle savedInstanceState) {
            // Sets the binding context first so the next inflate can bind to ViewModel.
            this.EnsureBindingContextIsSet(inflater);

			var view = this.BindingInflate(Resource.Layout.debugstatus, container, false);
            return view;
        }
    }
}
