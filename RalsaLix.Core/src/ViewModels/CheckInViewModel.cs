/*
 * A view model for one room's check-in and do-not-disturb controls. The constructor resolves the
 * messenger, hotel service and dialog plugin. It reads the technician's current check-in record to
 * pick one of three states: checked in here, checked in to another room, or not checked in.
 * DoCheckIn toggles between check-in and check-out through the hotel service and reloads the
 * record. DoDnd sets a do-not-disturb time on the local room and publishes the change as a JSON
 * message.
 */
using Cirrious.CrossCore;
using Cirrious.MvvmCross.Plugins.Messenger;
using Cirrious.MvvmCross.ViewModels;
using RalsaLix.Common.ViewModels;
using RalsaLix.Core.Helpers;
using RalsaLix.Core.Models;
using RalsaLix.Core.Plugins;
using RalsaLix.Core.Services;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Linq.Expressions;
using System.Windows.Input;

namespace RalsaLix.Core.ViewModels
{
    public class CheckInViewModel : BaseViewModel
	{
        private readonly IMvxMessenger _messenger;
        private readonly IHotelService _hotelService;
        private readonly IDialogPlugin _dialogPlugin;

        // Constructor
        public CheckInViewModel(string hotelId, string roomId, string title, HotelRoom room)
        {
            this.HotelId = hotelId;
            this.RoomId = roomId;
            this.Room   = room;
            this._messenger = Cirrious.CrossCore.Mvx.Resolve<IMvxMessenger>();
            this._hotelService = Mvx.Resolve<IHotelService>();
            this._dialogPlugin = Mvx.Resolve<IDialogPlugin>();

            this.Title = title;

            // The returned record describes the technician's active check-in, which may belong to
            // a different room than roomId.
            this.HotelTech = _hotelService.GetCheckIn(hotelId, roomId);
            if (this.HotelTech != null)
            {
                if (this.HotelTech.CheckedIn != null)
                {
                    if (this.HotelTech.RoomId == roomId)
                    {
                        CheckInStatus = String.Format("You checked in at {0}", this.HotelTech.CheckedIn.Value.ToLocalTime());
                        this.CheckInButtonLabel = "Check Out";
                    }
                    else
                    {
                        // The status names the other room by its number, so that room is looked up
                        // by the id stored on the check-in record.
                        var activeRoom = _hotelService.GetRoom(this.HotelTech.RoomId);
                        CheckInStatus = String.Format("You are currently checked in to room {0}", activeRoom.RoomNumber);
                        this.CheckInButtonLabel = "Check Out";
                    }
                    // Returning skips the "Not checked in" defaults below, which apply when there
                    // is no record or it has no CheckedIn time.
                    return;
                }
            }

            CheckInStatus = "Not checked in";
            this.CheckInButtonLabel = "Check In";
		}

        public HotelTech HotelTech {get; set;} 
        public string Key { get; set; }
        public string RoomId { get; set; }
        public HotelRoom Room { get; set; }
        public JObject TabConfig { get; set; }

        // ViewModel properties

        private string _title;
        public string Title 
        { 
            get { return _title; } 
            set { _title = value; RaisePropertyChanged(() => Title); } 
        }

        /// <summary>
        /// True whenever an active check-in exists, whether it is for this room or another.
        /// </summary>
        public bool IsCheckedIn
        {
            get { return this.HotelTech != null ? this.HotelTech.CheckedIn != null : false; }
        }

        private string _name;
        public string Name 
        { 
            get { return _name; } 
            set { _name = value; RaisePropertyChanged(() => Name); } 
        }

        public string DndStatus
        { 
            get {
                // An empty string, rather than null, is shown when no do-not-disturb time is set.
                return this.Room.DndUntilUtc == null ? 
                    "" : 
                    String.Format("Do Not Disturb until {0}", this.Room.DndUntilUtc.Value.ToLocalTime());
            } 
            // The assigned value is ignored. Setting the property only raises a change
            // notification, and the text is always recomputed from Room.
            set {
                RaisePropertyChanged(() => DndStatus);
            } 
        }

        public string DndButtonLabel
        { 
            get {
                return "Do Not Disturb";
            } 
        }

        private MvxCommand _dndCommand;
        public ICommand DndCommand
        {
            get {
                _dndCommand = _dndCommand ?? new MvxCommand(DoDnd);
                return _dndCommand;
            }
        }
        private void DoDnd()
        {
            // The picker opens at the current time. The chosen time is added to today's date and
            // converted to UTC, so a time earlier than now lands earlier today, not tomorrow.
            _dialogPlugin.ShowTimePicker("Select Time", DateTime.Now.TimeOfDay, newTime => {
                this.Room.DndBy = AppSettings.Instance.Name;
                this.Room.DndUntilUtc = DateTime.Today.Add(newTime).ToUniversalTime();
                var dndJson = new JObject();
                dndJson["techName"] = this.Room.DndBy;
                dndJson["until"] = this.Room.DndUntilUtc;
                RaisePropertyChanged(() => DndStatus);
                RaisePropertyChanged(() => DndButtonLabel);
                // The same JObject is passed as both JSON arguments. This method updates only the
                // in-memory Room and the message, and makes no hotel service call itself.
                _messenger.Publish(new JsonChangedMessage(this, RoomId, "dnd", dndJson, dndJson));
            });
        }

        private string _checkInStatus;
        public string CheckInStatus
        {
            get { return _checkInStatus; }
            set
            {
                _checkInStatus = value;
                RaisePropertyChanged(() => CheckInStatus);
            }
        }

        private string _checkInButtonLabel;
        public string CheckInButtonLabel
        {
            get { return _checkInButtonLabel; }
            set
            {
                _checkInButtonLabel = value;
                RaisePropertyChanged(() => CheckInButtonLabel);
            }
        }

        private MvxCommand _checkInCommand;
        public ICommand CheckInCommand
        {
            get
            {
                _checkInCommand = _checkInCommand ?? new MvxCommand(DoCheckIn);
                return _checkInCommand;
            }
        }
        private void DoCheckIn()
        {
            // When checked in anywhere, the tap checks out of the room recorded on HotelTech,
            // which may not be this one.
            if (this.IsCheckedIn)
            {
                CheckInStatus = "You are not checked in";
                this.CheckInButtonLabel = "Check In";
                _hotelService.CheckOutRoom(this.HotelId, this.HotelTech.RoomId);
            }
            else
            {
                // The status shows the local time of the tap, not a time returned by the service.
                CheckInStatus = String.Format("You checked in at {0}", DateTime.Now);
                this.CheckInButtonLabel = "Check Out";
                _hotelService.CheckInRoom(this.HotelId, this.RoomId);
            }
            // The record is reloaded so that IsCheckedIn, and therefore the next tap, reflects the
            // service's new state.
            HotelTech = _hotelService.GetCheckIn(this.HotelId, this.RoomId);
        }
    }
}
