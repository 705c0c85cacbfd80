using Cirrious.CrossCore;
using Cirrious.MvvmCross.Droid.Views;
using Cirrious.MvvmCross.ViewModels;
using RalsaLix.Core.Interfaces;

namespace RalsaLix.Droid.Services
{
    /// <summary>
    /// Closes the activity that shows the view model.
    /// </summary>
    public class ViewModelCloser : IViewModelCloser
    {
        public void RequestClose(MvxViewModel viewModel)
        {
            Mvx.Resolve<IMvxAndroidViewPresenter>().Close(viewModel);
        }
    }
}
