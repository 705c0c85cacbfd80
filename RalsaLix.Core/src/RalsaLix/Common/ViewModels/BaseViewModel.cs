/*
 * Base for view models. Its constructor pulls the shared services, messenger, version plugin and
 * closer from the IoC container, so subclasses inherit them without injection. It exposes lazily
 * built commands for a forced sync of HotelId, for sign-out and for opening the settings and debug
 * screens. It also lets callers refresh bindings to the shared AppSettings singleton.
 */
using Cirrious.CrossCore;
using Cirrious.MvvmCross.Plugins.Messenger;
using Cirrious.MvvmCross.ViewModels;
using RalsaLix.Core.Helpers;
using RalsaLix.Core.Interfaces;
using RalsaLix.Core.Plugins;
using RalsaLix.Core.Services;
using RalsaLix.Core.ViewModels;
using System.Threading.Tasks;
using System.Windows.Input;

namespace RalsaLix.Common.ViewModels
{
  public class BaseViewModel : MvxViewModel
  {
    private readonly IViewModelCloser _viewModelCloser;

    public BaseViewModel()
    {
      _viewModelCloser = Mvx.Resolve<IViewModelCloser>();

      HotelService = Mvx.Resolve<IHotelService>();
      MeterService = Mvx.Resolve<IMeterService>();
      Messenger = Mvx.Resolve<IMvxMessenger>();
      SigninService = Mvx.Resolve<ISigninService>();
      Version = Mvx.Resolve<IVersionPlugin>();
    }

    public ISigninService SigninService { get; private set; }

    public IMvxMessenger Messenger { get; private set; }

    public IHotelService HotelService { get; private set; }

    public IMeterService MeterService { get; set; }

    public AppSettings Settings
    {
      get { return AppSettings.Instance; }
    }

    public IVersionPlugin Version { get; private set; }

    public string HotelId { get; set; }

    private MvxCommand _syncCommand;
    public ICommand SyncCommand
    {
      get
      {
        // The command is created on first read and then reused, so every binding gets the same
        // instance.
        _syncCommand = _syncCommand ?? new MvxCommand(DoSync);
        return _syncCommand;
      }
    }

    private void DoSync()
    {
      // The sync runs on a thread-pool task that is not awaited, so the command returns at once.
      // HotelId is read only when the task runs.
      Task.Run(() => HotelService.Sync(HotelId, SyncModes.Force));
    }

    private MvxCommand _signoutCommand;
    public ICommand SignoutCommand
    {
      get
      {
        _signoutCommand = _signoutCommand ?? new MvxCommand(DoSignout);
        return _signoutCommand;
      }
    }

    private void DoSignout()
    {
      // Sign-out completes before the sign-in screen is shown, and this view model then asks the
      // closer to remove it.
      SigninService.Signout();
      ShowViewModel<SigninViewModel>();
      Close();
    }

    private MvxCommand _settingsCommand;
    public ICommand SettingsCommand
    {
      get
      {
        _settingsCommand = _settingsCommand ?? new MvxCommand(() => ShowViewModel<SettingsViewModel>());
        return _settingsCommand;
      }
    }

    private MvxCommand _showDebugCommand;
    public ICommand ShowDebugCommand
    {
      get
      {
        _showDebugCommand = _showDebugCommand ?? new MvxCommand(() => ShowViewModel<DebugViewModel>());
        return _showDebugCommand;
      }
    }

    public void NotifySettingsChanged()
    {
      // Settings always returns the same singleton, so only this raise tells bindings that its
      // contents changed.
      RaisePropertyChanged(() => Settings);
    }

    protected void Close()
    {
      _viewModelCloser.RequestClose(this);
    }
  }
}
