/*
 * Settings screen for the meter device. MeterName has no backing field and reads and writes the
 * shared Settings store directly. The constructor subscribes to Bluetooth device messages. Each
 * message stores the device address as the meter MAC and the device name as MeterName. The connect
 * command opens the device list screen.
 */
using System;
using System.Windows.Input;
using Cirrious.MvvmCross.Community.Plugins.Sqlite;
using Cirrious.MvvmCross.Plugins.Messenger;
using Cirrious.MvvmCross.ViewModels;
using RalsaLix.Common.ViewModels;
using RalsaLix.Core.Services;

namespace RalsaLix.Core.ViewModels
{
    
    public class SettingsViewModel : BaseViewModel
    {
        private readonly IMeterService _meterService;
        private readonly IBluetoothMeterService _bluetoothMeterService;
        private readonly IMvxMessenger _messenger;
        /// <summary>
        /// The token is kept in a field because the MvvmCross messenger holds subscriptions weakly
        /// by default. Without a live token, the handler could be garbage-collected and stop
        /// receiving messages.
        /// </summary>
        private MvxSubscriptionToken _tokenDevice;

        public SettingsViewModel(IMeterService meterService, IBluetoothMeterService bluetoothMeterService, 
            IMvxMessenger messenger)
        {
            _meterService = meterService;
            _bluetoothMeterService = bluetoothMeterService;
            _messenger = messenger;
            _tokenDevice = _messenger.Subscribe<BluetoothMeterDeviceMessage>(message =>
            {
                // The address goes straight into Settings with no notification. The name goes
                // through the MeterName setter, so bound views refresh.
                Settings.MeterMac = message.DeviceAddress;
                MeterName = message.DeviceName;
            });
        }

        public string MeterName
        {
            get { return Settings.MeterName; }
            set
            {
                Settings.MeterName = value;
                RaisePropertyChanged(() => MeterName);
            }
        }

        private MvxCommand _connectCommand;

        public ICommand ConnectCommand
        {
            get
            {
                _connectCommand = _connectCommand ?? new MvxCommand(DoConnect);
                return _connectCommand;
            }
        }

        private void DoConnect()
        {
            ShowViewModel<DeviceListViewModel>();
        }
    }
}
