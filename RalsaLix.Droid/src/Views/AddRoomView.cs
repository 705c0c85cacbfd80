/*
 * Activity labelled "Add Rooms" that inflates the AddRoomView layout for an AddRoomViewModel and
 * does nothing beyond setting that layout.
 */
using Android.App;
using Android.OS;
using RalsaLix.Core.ViewModels;

namespace RalsaLix.Droid.Views
{
    [Activity(Label = "Add Rooms")]
    public class AddRoomView : BaseView<AddRoomViewModel>
    {
        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            SetContentView(Resource.Layout.AddRoomView);
        }
    }
}
