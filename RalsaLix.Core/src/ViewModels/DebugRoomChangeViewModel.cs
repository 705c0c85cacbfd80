/*
 * A debug screen that lists the hotel service's pending room change records. It deletes a record
 * when a RoomChangeDeleteMessage arrives and the user confirms. FixupCommand rewrites records
 * whose ids differ from their Utils.CleanId form. Subscribe and Unsubscribe bracket the message
 * handling. After each delete or fixup, the list is reloaded from the service rather than edited
 * in place.
 */
using Acr.MvvmCross.Plugins.UserDialogs;
using Cirrious.MvvmCross.Plugins.Messenger;
using Cirrious.MvvmCross.ViewModels;
using System;
using System.Collections.Generic;
using System.Windows.Input;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RalsaLix.Common.ViewModels;
using RalsaLix.Core.Common;
using RalsaLix.Core.Plugins;

namespace RalsaLix.Core.ViewModels
{
    public class DebugRoomChangeViewModel : BaseViewModel
	{
        // Fields
        private MvxSubscriptionToken _roomChangeDeleteSubscription;
        private readonly IUserDialogService _dialog;
        private readonly IMvxMessenger _messenger;

        private IList<RalsaLix.Core.Models.RoomChange> _roomChangeList = new List<Models.RoomChange>();

        // Constructor
        public DebugRoomChangeViewModel()
        {
            _messenger = Cirrious.CrossCore.Mvx.Resolve<IMvxMessenger>();
            _dialog = Cirrious.CrossCore.Mvx.Resolve<IUserDialogService>();

            this.RoomChangeList = this.HotelService.GetChangeList();
        }
 
        public void Subscribe()
        {
            // The token is kept so Unsubscribe can remove this exact subscription, so Subscribe
            // must be called first.
            _roomChangeDeleteSubscription = _messenger.Subscribe<RoomChangeDeleteMessage>(DoDeleteRoomChange);
        }

        public void Unsubscribe()
        {
            _messenger.Unsubscribe<RoomChangeDeleteMessage>(_roomChangeDeleteSubscription);
        }

        /// <summary>
        /// Handlers run on an async void method, so the confirm dialog does not block the
        /// messenger. A "No" answer leaves the list unchanged.
        /// </summary>
        async void DoDeleteRoomChange(RoomChangeDeleteMessage message)
        {
            Cirrious.CrossCore.Mvx.Trace("Got RoomChangeDeleteMessage {0}", message.RoomChange.Id);

            if (!await _dialog.ConfirmAsync("Are you sure you want to delete this item?", 
                                            "Delete Room Change", 
                                            "Yes",
                                            "No"))
                return;

            this.HotelService.DeleteRoomChange(message.RoomChange.Id);
            // Reloading from the service keeps the bound list in step with whatever
            // DeleteRoomChange stored.
            this.RoomChangeList = this.HotelService.GetChangeList();
        }

        public IList<RalsaLix.Core.Models.RoomChange> RoomChangeList
        {
            get { return _roomChangeList; }
            set { this._roomChangeList = value; RaisePropertyChanged(() => RoomChangeList); }
        }

        /// <summary>
        /// Each read returns a new command instance. Running it walks the current change list once.
        /// </summary>
        public ICommand FixupCommand
        {
            get {
                return new MvxCommand(() =>
                {
                    foreach (var roomChange in this.HotelService.GetChangeList())
                    {
                        var id     = roomChange.Id;
                        var cleaned = Utils.CleanId(id);
                        // Records whose ids are already clean are skipped, so running the fixup
                        // again changes nothing for them.
                        if (id != cleaned)
                        {
                            // Fix the list record
                            var room = HotelService.GetRoom(id);
                            // The room record is renamed before the change entry so both end up
                            // under the cleaned id, and neither stays under the old one.
                            room.Id = cleaned;
                            HotelService.UpdateRoom(room);
                            HotelService.DeleteRoom(id);
 
                            // The "id" inside both JSON payloads is rewritten too, so the stored
                            // JSON agrees with the record's new id.
                            roomChange.Id = cleaned;
                            if (roomChange.NewJson != null)
                            {
                                var json = JsonConvert.DeserializeObject<JObject>(roomChange.NewJson);
                                json.TrySetValue("id", cleaned);
                                roomChange.NewJson = JsonConvert.SerializeObject(json);
                            }
                            if (roomChange.Json != null)
                            {
                                var json = JsonConvert.DeserializeObject<JObject>(roomChange.Json);
                                json.TrySetValue("id", cleaned);
                                roomChange.Json = JsonConvert.SerializeObject(json);
                            }
                            HotelService.UpdateRoomChange(roomChange);
                            // The update under the cleaned id happens before the old id is
                            // deleted, so the record is never absent from the store.
                            HotelService.DeleteRoomChange(id);
                        }
                    }
                    IToastPlugin toast = Cirrious.CrossCore.Mvx.Resolve<IToastPlugin>();
                    toast.Show("Room changes have been fixed.");
                    RoomChangeList = this.HotelService.GetChangeList();
                });
            }
        }
	}
}
