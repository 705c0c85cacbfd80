/*
 * Builds one clickable text row for each bonded device of the default Bluetooth adapter. A click
 * publishes a BluetoothMeterDeviceMessage with that device's name and address, then finishes the
 * activity. Subscribers to that message take the choice from there.
 */
using Android.App;
using Android.Bluetooth;
using Android.OS;
using Android.Widget;
using Cirrious.CrossCore;
using Cirrious.MvvmCross.Plugins.Messenger;
using RalsaLix.Core.Services;
using RalsaLix.Core.ViewModels;

namespace RalsaLix.Droid.Views
{
    /// <summary>
    /// The paired Bluetooth devices; choosing one announces it as the meter and closes.
    /// </summary>
    [Activity(Label = "Choose Meter")]
    public class DeviceListView : BaseView<DeviceListViewModel>
    {
        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            SetContentView(Resource.Layout.DeviceListView);

            var list = FindViewById<LinearLayout>(Resource.Id.devices);
            // With no paired devices the list stays empty.
            foreach (var device in BluetoothAdapter.DefaultAdapter.BondedDevices)
            {
                var row = new TextView(this) { Text = device.Name };
                // The name and address are copied into locals so each click handler keeps its own
                // device's values.
                var name = device.Name;
                var address = device.Address;
                row.Click += (sender, args) =>
                {
                    Mvx.Resolve<IMvxMessenger>().Publish(new BluetoothMeterDeviceMessage(this, name, address));
                    Finish();
                };
                list.AddView(row);
            }
        }
    }
}
