using Cirrious.MvvmCross.ViewModels;
using MvvmCross.Droid.Support;

namespace RalsaLix.Droid.Views
{
    /// <summary>
    /// A screen without the navigation drawer, typed by its view model.
    /// </summary>
    public class BaseView<T> : MvxActionBarActivity where T : MvxViewModel
    {
        public new T ViewModel
        {
            get { return (T)base.ViewModel; }
            set { base.ViewModel = value; }
        }
    }
}
