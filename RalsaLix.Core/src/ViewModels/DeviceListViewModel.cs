/*
 * An empty MvvmCross view model with no state or commands of its own.
 */
using Acr.MvvmCross.Plugins.UserDialogs;
using Cirrious.MvvmCross.ViewModels;

namespace RalsaLix.Core.ViewModels
{
    public class DeviceListViewModel 
        : MvxViewModel
    {
        public DeviceListViewModel()
        {
        }
    }
}
