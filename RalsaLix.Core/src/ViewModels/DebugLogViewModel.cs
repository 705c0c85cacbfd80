/*
 * Reads the whole log once, at construction, and keeps at most its last 16000 characters for
 * display.
 */
using Cirrious.CrossCore;
using RalsaLix.Common.ViewModels;
using RalsaLix.Core.Plugins;

namespace RalsaLix.Core.ViewModels
{
  public class DebugLogViewModel : BaseViewModel
  {
    private string _logText;

    public DebugLogViewModel()
    {
      var logger = Mvx.Resolve<ILogReader>();
      var text = logger.ReadAll();
      // For example, a 20000-character log keeps the characters from 4000 onward, and shorter text
      // is kept whole.
      LogText = text.Length > 16000 ? text.Substring(text.Length - 16000) : text;
    }

    public string LogText
    {
      get { return _logText; }
      set { _logText = value; RaisePropertyChanged(() => LogText); }
    }
  }
}
