using Android.Views;
using Cirrious.MvvmCross.Binding.Droid.BindingContext;

namespace Mvvm.Framework
{
    /// <summary>
    /// Hands a binding context the inflater it inflates with.
    /// </summary>
    public class LayoutInflaterProvider : IMvxLayoutInflater
    {
        public LayoutInflaterProvider(LayoutInflater layoutInflater)
        {
            LayoutInflater = layoutInflater;
        }

        public LayoutInflater LayoutInflater { get; private set; }
    }
}
