/*
 * Edits the meter IP setting. The constructor loads the stored value from app settings, a bound
 * view edits Value, and UpdateSetting writes it back and tells the parent view model.
 */
using Cirrious.MvvmCross.ViewModels;
using RalsaLix.Common.ViewModels;
using RalsaLix.Core.Helpers;

namespace RalsaLix.Core.ViewModels
{
    public class MeterIpSettingViewModel : MvxViewModel
    {
        private readonly BaseViewModel _parentView;
        private string _value;

        public MeterIpSettingViewModel(BaseViewModel parentView)
        {
            _parentView = parentView;
            Value = AppSettings.Instance.MeterIp;
        }

        public string Value
        {
            get { return _value; }
            set
            {
                _value = value;
                RaisePropertyChanged(() => Value);
            }
        }

        /// <summary>
        /// Nothing is stored until this runs. The value is written before the parent is notified,
        /// so the parent already sees the new IP.
        /// </summary>
        public void UpdateSetting()
        {
            AppSettings.Instance.MeterIp = Value;
            _parentView.NotifySettingsChanged();
        }
    }
}
