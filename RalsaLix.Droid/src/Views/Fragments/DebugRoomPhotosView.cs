/*
 * Inflates the room-photos debug layout, bound to DebugRoomPhotosViewModel. It has no subscription
 * hooks.
 */
using Android.Views;
using RalsaLix.Core.ViewModels;
using Cirrious.MvvmCross.Droid.Fragging.Fragments;
using Cirrious.MvvmCross.Binding.Droid.BindingContext;
using Android.Runtime;

namespace RalsaLix.Droid.Views.Fragments {
    [Register("selvarix.hotel.droid.views.fragments.DebugRoomPhotosView")]
    public class DebugRoomPhotosView : MyMvxFragment<DebugRoomPhotosViewModel> {
        public override Android.Views.View OnCreateView(LayoutInflater inflater, ViewGroup container, Android.OS.Bundle savedInstanceState) {
            // The binding context must exist before binding inflation, or the bindings have no
            // source.
            this.EnsureBindingContextIsSet(inflater);

            var view = this.BindingInflate(Resource.Layout.debugroomphotos, container, false);
            
            return view;
        }
    }
}
