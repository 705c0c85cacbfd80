/*
 * Inflates the debug log layout with MvvmCross bindings to DebugLogViewModel. It adds no lifecycle
 * hooks.
 */
using Android.Views;
using RalsaLix.Core.ViewModels;
using Cirrious.MvvmCross.Droid.Fragging.Fragments;
using Cirrious.MvvmCross.Binding.Droid.BindingContext;
using Android.Runtime;

namespace RalsaLix.Droid.Views.Fragments {
    [Register("selvarix.hotel.droid.views.fragments.DebugLogView")]
    public class DebugLogView : MyMvxFragment<DebugLogViewModel> {
        public override Android.Views.View OnCreateView(LayoutInflater inflater, ViewGroup container, Android.OS.Bundle savedInstanceState) {
            // This is required before BindingInflate so the bindings resolve against ViewModel.
            this.EnsureBindingContextIsSet(inflater);

			var view = this.BindingInflate(Resource.Layout.debuglog, container, false);
            return view;
        }
    }
}
