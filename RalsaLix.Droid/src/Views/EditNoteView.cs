/*
 * Activity labelled "Note" that inflates the EditNoteView layout for an EditNoteViewModel and does
 * nothing beyond setting that layout.
 */
using Android.App;
using Android.OS;
using RalsaLix.Core.ViewModels;

namespace RalsaLix.Droid.Views
{
    [Activity(Label = "Note")]
    public class EditNoteView : BaseView<EditNoteViewModel>
    {
        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            SetContentView(Resource.Layout.EditNoteView);
        }
    }
}
