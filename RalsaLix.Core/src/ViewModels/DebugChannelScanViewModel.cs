/*
 * Loads the scan list from MeterService when constructed. Between Subscribe and Unsubscribe, it
 * handles a ChannelScanDeleteMessage by asking the user to confirm and then deleting the named
 * scan. After a delete it reloads the list, so anything bound to ChannelScanList refreshes.
 */
using System.Collections.Generic;
using Acr.MvvmCross.Plugins.UserDialogs;
using Cirrious.CrossCore;
using Cirrious.MvvmCross.Plugins.Messenger;
using RalsaLix.Common.ViewModels;
using RalsaLix.Core.Models;

namespace RalsaLix.Core.ViewModels
{
    /// <summary>
    /// Debug screen listing the stored channel scans; a scan is deleted after the user confirms.
    /// </summary>
    public class DebugChannelScanViewModel : BaseViewModel
    {
        /// <summary>
        /// Set by Subscribe and handed back in Unsubscribe, so the two are meant to be called in
        /// pairs.
        /// </summary>
        private MvxSubscriptionToken _channelScanDeleteSubscription;
        private readonly IUserDialogService _dialog;
        private IList<ChannelScan> _channelScanList = new List<ChannelScan>();

        public DebugChannelScanViewModel()
        {
            _dialog = Mvx.Resolve<IUserDialogService>();
            ChannelScanList = MeterService.GetScans();
        }

        public void Subscribe()
        {
            _channelScanDeleteSubscription = Messenger.Subscribe<ChannelScanDeleteMessage>(DoDeleteChannelScan);
        }

        public void Unsubscribe()
        {
            Messenger.Unsubscribe<ChannelScanDeleteMessage>(_channelScanDeleteSubscription);
        }

        /// <summary>
        /// Being async void, this cannot be awaited by the messenger, so an exception here does not
        /// reach the publisher; answering No leaves both the scan and the list untouched.
        /// </summary>
        async void DoDeleteChannelScan(ChannelScanDeleteMessage message)
        {
            Mvx.Trace("Got ChannelScanDeleteMessage {0}", message.ChannelScan.Id);

            if (!await _dialog.ConfirmAsync("Are you sure you want to delete this item?", "Delete Channel Scan", "Yes", "No"))
                return;

            MeterService.DeleteScan(message.ChannelScan.Id);
            // The list is re-read rather than edited locally, so it matches what MeterService
            // keeps, and the setter raises the change.
            ChannelScanList = MeterService.GetScans();
        }

        public IList<ChannelScan> ChannelScanList
        {
            get { return _channelScanList; }
            set { _channelScanList = value; RaisePropertyChanged(() => ChannelScanList); }
        }
    }
}
