/*
 * Lets the user pick a server host from a fixed list of three entries. Each entry pairs a host as
 * the key with a display label as the value. The constructor preselects the entry whose key
 * matches the stored host. UpdateSetting saves the chosen key and notifies the parent view model.
 */
using System.Collections.Generic;
using System.Linq;
using Cirrious.MvvmCross.ViewModels;
using RalsaLix.Common.ViewModels;
using RalsaLix.Core.Helpers;

namespace RalsaLix.Core.ViewModels
{
    public class ServerSettingViewModel : MvxViewModel
    {
        private readonly BaseViewModel _parentView;
        private IList<KeyValuePair<string, string>> _items;
        private KeyValuePair<string, string> _selectedItem;

        public ServerSettingViewModel(BaseViewModel parentView)
        {
            _parentView = parentView;
            var list = new List<KeyValuePair<string, string>>();
            list.Add(new KeyValuePair<string, string>("192.168.205.96", "Local"));
            list.Add(new KeyValuePair<string, string>("svcdev.service.example", "Development"));
            list.Add(new KeyValuePair<string, string>("svc.service.example", "Production"));
            Items = list;
            // KeyValuePair is a struct, so when no entry matches the stored host, FirstOrDefault
            // returns a pair whose key and value are both null rather than returning null. If the
            // user never picks an entry, UpdateSetting then stores that null key.
            SelectedItem = Items.FirstOrDefault(x => x.Key == AppSettings.Instance.Host);
        }
      
        public IList<KeyValuePair<string, string>> Items
        {
            get { return _items; }
            set
            {
                _items = value;
                RaisePropertyChanged(() => Items);
            }
        }

        public KeyValuePair<string, string> SelectedItem
        {
            get { return _selectedItem; }
            set
            {
                _selectedItem = value;
                RaisePropertyChanged(() => SelectedItem);
            }
        }

        public void UpdateSetting()
        {
            // Only the key, the host itself, is stored; the label exists only for display.
            AppSettings.Instance.Host = SelectedItem.Key;
            _parentView.NotifySettingsChanged();
        }
    }
}
