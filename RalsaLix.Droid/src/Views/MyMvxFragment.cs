using Cirrious.MvvmCross.Droid.Fragging.Fragments;
using Cirrious.MvvmCross.ViewModels;

namespace RalsaLix.Droid.Views
{
    /// <summary>
    /// The fragments' base; the view pager's adapter hands each its view model.
    /// </summary>
    public class MyMvxFragment : MvxFragment
    {
    }

    public class MyMvxFragment<T> : MyMvxFragment where T : MvxViewModel
    {
        public new T ViewModel
        {
            get { return (T)base.ViewModel; }
            set { base.ViewModel = value; }
        }
    }
}
