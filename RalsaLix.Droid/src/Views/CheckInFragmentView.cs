/*
 * Inflates the check-in fragment's layout with data binding against its view model, and keeps a
 * typed reference to that view model in VM.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Support.V4.App;
using Android.Views;
using Android.Widget;
using Cirrious.CrossCore;
using Cirrious.MvvmCross.Binding.BindingContext;
using Cirrious.MvvmCross.Binding.Droid.BindingContext;
using Cirrious.MvvmCross.Droid.Fragging.Fragments;
using RalsaLix.Core.Services;
using RalsaLix.Core.ViewModels;

namespace RalsaLix.Droid.Views
{
    [Register("selvarix.hotel.droid.views.CheckInFragmentView")]
    public class CheckInFragmentView : MyMvxFragment
    {
        public CheckInViewModel VM { get; set; }

        public override Android.Views.View OnCreateView(Android.Views.LayoutInflater inflater, Android.Views.ViewGroup container, Bundle savedInstanceState)
        {
            Mvx.Trace("CIFG OnCreateView");
            // VM is set before the binding context and the inflation, so it is ready once the view
            // exists. The cast throws if the bound view model is not a CheckInViewModel.
            this.VM = (CheckInViewModel)ViewModel;
            this.EnsureBindingContextIsSet(inflater);

            var view = this.BindingInflate(Resource.Layout.FragmentCheckin, container, false);

            return view;
        }
    }
}
