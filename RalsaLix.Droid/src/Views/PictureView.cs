/*
 * Shows the picture that the view model's ImagePath names. The MvvmCross file store turns that
 * path into a native one, and BitmapHelper loads the file into the layout's picture ImageView.
 */
using Android.App;
using Android.OS;
using Android.Widget;
using Cirrious.CrossCore;
using Cirrious.MvvmCross.Plugins.File;
using RalsaLix.Core.ViewModels;
using RalsaLix.Droid.Helpers.Graphics;

namespace RalsaLix.Droid.Views
{
    [Activity(Label = "Picture")]
    public class PictureView : BaseView<PictureViewModel>
    {
        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            SetContentView(Resource.Layout.PictureView);

            var path = Mvx.Resolve<IMvxFileStore>().NativePath(ViewModel.ImagePath);
            BitmapHelper.SetImageFromFile(FindViewById<ImageView>(Resource.Id.picture), path);
        }
    }
}
