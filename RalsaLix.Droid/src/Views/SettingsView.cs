/*
 * Fills the settings screen with two bound panels. Each is inflated into its own container with
 * its own small view model built on the SettingsViewModel. The server panel is watched through
 * PropertyChanged and writes its setting as soon as SelectedItem changes. The meter address panel
 * writes only from the Save button's click, which then shows a toast.
 */
using Android.App;
using Android.OS;
using Android.Views;
using Android.Widget;
using Cirrious.MvvmCross.Binding.Droid.BindingContext;
using Mvvm.Framework;
using RalsaLix.Core.ViewModels;

namespace RalsaLix.Droid.Views
{
    /// <summary>
    /// The meter, the server and the meter's address. Choosing a server saves it at once; Save
    /// stores the meter's address.
    /// </summary>
    [Activity(Label = "Settings")]
    public class SettingsView : BaseNavView<SettingsViewModel>
    {
        private ServerSettingViewModel _serverSetting;
        private MeterIpSettingViewModel _meterIpSetting;

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            SetContentView(Resource.Layout.SettingsView);

            _serverSetting = new ServerSettingViewModel(ViewModel);
            _meterIpSetting = new MeterIpSettingViewModel(ViewModel);
            Inflate(Resource.Layout.server_setting, Resource.Id.serverSetting, _serverSetting);
            Inflate(Resource.Layout.meter_ip_setting, Resource.Id.meterIpSetting, _meterIpSetting);

            _serverSetting.PropertyChanged += (sender, args) =>
            {
                // The property name is matched as a string, so renaming SelectedItem would
                // silently stop the server choice from being written.
                if (args.PropertyName == "SelectedItem")
                    _serverSetting.UpdateSetting();
            };
            FindViewById<Button>(Resource.Id.saveSettings).Click += (sender, args) =>
            {
                _meterIpSetting.UpdateSetting();
                Toast.MakeText(this, "Settings saved", ToastLength.Short).Show();
            };
        }

        private void Inflate(int layoutId, int containerId, object viewModel)
        {
            // A separate binding context for each panel makes the inflated layout bind to that
            // panel's view model, not to the activity's ViewModel.
            var context = new MvxAndroidBindingContext(this, new LayoutInflaterProvider(LayoutInflater), viewModel);
            context.BindingInflate(layoutId, FindViewById<ViewGroup>(containerId));
        }

        protected override NavDrawerItem GetSelfNavDrawerItem()
        {
            return NavDrawerItem.Settings;
        }
    }
}
