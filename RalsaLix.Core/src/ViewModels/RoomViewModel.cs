/*
 * Presents one hotel room. It loads the room, its hotel and the room's template, then builds one
 * DynamicViewModel per template tab plus a check-in view model. The room's stored JSON is kept
 * parsed in JObject. While subscribed, each JsonChangedMessage from a tab is written back into
 * JObject and Room.Json, Room.Status is recomputed, and the room is sent with the change delta to
 * the hotel service. Navigation must be set through Init or a bundle reload before Start or the
 * lazy tab getters call LoadData.
 */
using System;
using System.Collections.Generic;
using Acr.MvvmCross.Plugins.BarCodeScanner;
using Acr.MvvmCross.Plugins.UserDialogs;
using Cirrious.CrossCore;
using Cirrious.MvvmCross.Plugins.Messenger;
using Cirrious.MvvmCross.ViewModels;
using RalsaLix.Common.ViewModels;
using RalsaLix.Core.Common;
using RalsaLix.Core.Helpers;
using RalsaLix.Core.Models;
using RalsaLix.Core.Plugins;
using RalsaLix.Core.Services;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace RalsaLix.Core.ViewModels
{
    public class RoomViewModel : BaseViewModel
    {
        private readonly IBarCodeScanner _scanner;
        private readonly IUserDialogService _userDialog;
        private readonly IMvxMessenger _messenger;
        private readonly IToastPlugin _toastPlugin;
        private readonly IBluetoothMeterService _bluetoothMeterService;

        private MvxSubscriptionToken _token;
        private Models.Hotel _hotel;
        private IList<DynamicViewModel> _dynamicViewModels;
        private CheckInViewModel _checkInViewModel;
        private HotelRoom _room;

        public RoomViewModel(
            IBarCodeScanner scanner,
            IUserDialogService userDialog,
            IMvxMessenger messenger,
            IToastPlugin toastPlugin,
            IBluetoothMeterService bluetoothMeterService)
        {
            _scanner = scanner;
            _userDialog = userDialog;
            _messenger = messenger;
            _toastPlugin = toastPlugin;
            _bluetoothMeterService = bluetoothMeterService;
        }

        private void SetupConfiguration()
        {
            // Runs lazily from either getter and loads data first if there is no template yet.
            // Each tab's id becomes its DynamicViewModel's Key and selects that tab's section of
            // the room JSON.
            if (Template == null)
                LoadData();

            _dynamicViewModels = new List<DynamicViewModel>();
            foreach (var tabConfig in Template["tabs"])
            {
                var title = (string) tabConfig["title"];
                var key = (string) tabConfig["id"];

                _dynamicViewModels.Add(new DynamicViewModel(Hotel.Id, Room.Id, title, key, GetJObjectByKey(key),
                    tabConfig.ToObject<JObject>(), Room, Hotel));
            }

            _checkInViewModel = new CheckInViewModel(Hotel.Id, Room.Id, "Check In/Out", Room);
        }

        /// <summary>
        /// Returns the room's section for key. If there is none, it adds an empty object under key
        /// to JObject and returns that, so a new tab starts as {} and later snapshots land under
        /// the same key.
        /// </summary>
        private JObject GetJObjectByKey(string key)
        {
            JToken item;
            if (JObject.TryGetValue(key, out item))
                return item.ToObject<JObject>();
            var newItem = new JObject();
            JObject.Add(key, newItem);
            return newItem;
        }

        #region Navigation

        public class Nav
        {
            public string Id { get; set; }
        }

        public void Init(Nav navigation)
        {
            Navigation = navigation;
        }

        public Nav Navigation { get; set; }

        public override void Start()
        {
            base.Start();

            // The room is reloaded on every start. With a meter MAC configured, a connection is
            // made only when the meter is in the Listen or None state.
            LoadData();

            if (!string.IsNullOrEmpty(Settings.MeterMac))
            {
                var meterState = _bluetoothMeterService.GetState();
                if (meterState == BluetoothMeterState.Listen || meterState == BluetoothMeterState.None)
                    _bluetoothMeterService.Connect(Settings.MeterMac);
            }
        }

        protected override void SaveStateToBundle(IMvxBundle bundle)
        {
            Mvx.Trace("RoomViewModel: SaveStateToBundle");
            base.SaveStateToBundle(bundle);
            // Only Navigation goes into the bundle; LoadData rebuilds everything else from
            // Navigation.Id.
            bundle.Write(Navigation);
        }

        protected override void ReloadFromBundle(IMvxBundle state)
        {
            Mvx.Trace("RoomViewModel: ReloadFromBundle");
            base.ReloadFromBundle(state);
            Navigation = state.Read<Nav>();
        }

        private void LoadData()
        {
            // Order matters: the hotel is found through the room's HotelId, and the template needs
            // both. Setting Room also reparses JObject.
            Room = HotelService.GetRoom(Navigation.Id);
            Hotel = HotelService.Get(Room.HotelId);
            HotelId = Hotel.Id;
            Template = HotelService.GetTemplate(Hotel, Room);
        }

        #endregion

        public Models.Hotel Hotel
        {
            get { return _hotel; }
            set
            {
                _hotel = value;
                RaisePropertyChanged(() => Hotel);
            }
        }

        public IList<DynamicViewModel> DynamicViewModels
        {
            get
            {
                if (_dynamicViewModels == null)
                    SetupConfiguration();
                return _dynamicViewModels;
            }
        }

        public CheckInViewModel CheckInViewModel
        {
            get
            {
                if (_checkInViewModel == null)
                    SetupConfiguration();
                return _checkInViewModel;
            }
        }

        public HotelRoom Room
        {
            get { return _room; }
            set
            {
                _room = value;
                // A null Json on the room gives an empty object, so JObject is always set after
                // assigning a room.
                JObject = JObject.Parse(_room.Json ?? "{}");
                RaisePropertyChanged(() => Room);
            }
        }

        public JObject JObject { get; set; }

        public JObject Template { get; set; }

        public void SubscribeEvents()
        {
            // A non-null token means the handler is already attached, so repeated calls add no
            // second one.
            if (_token != null)
                return;

            _token = Messenger.Subscribe<JsonChangedMessage>(message =>
            {
                OnJsonChanged(message);
            });
        }

        public void UnsubscribeEvents()
        {
            Messenger.Unsubscribe<JsonChangedMessage>(_token);
            _token = null;
        }

        private void OnJsonChanged(JsonChangedMessage message)
        {
            Mvx.Trace("JsonChanged: RoomId=" + Room.Id + " UpdateId=" + message.Id + " " + message.Key);
            // Stores the tab's full snapshot under its key and reserializes the whole room into
            // Room.Json. It then updates the status and sends UpdateRoom only the delta wrapped
            // under the key, for example {"info":{"completed":true}}.
            JObject[message.Key] = message.JObject;

            var changed = new JObject {{message.Key, message.Changed}};
            Room.Json = JObject.ToString(Formatting.None);

            UpdateRoomStatus();
            
            HotelService.UpdateRoom(Room, changed);
        }

        private void UpdateRoomStatus()
        {
            // An unresolved Issue stays as it is. A resolved Issue becomes Completed when
            // info.completed is true, otherwise In Progress. An existing CompletedBy is kept, and
            // CompletedUtc is filled only while it is still MinValue.
            var completed = JObject.GetValue<bool>("info.completed");
            if (Room.Status == "Issue" && JObject.GetValue<bool>("info.issueResolved"))
            {
                if (completed)
                {
                    Room.Status = "Completed";
                    Room.CompletedBy = Room.CompletedBy ?? AppSettings.Instance.Name;
                    if (Room.CompletedUtc == DateTime.MinValue)
                        Room.CompletedUtc = DateTime.UtcNow;
                }
                else
                {
                    Room.Status = "In Progress";
                }
            }

            // Locked and Issue rooms are skipped here. If completed, any other status becomes
            // Completed with a fresh CompletedUtc. If not completed, a Completed or Pending room
            // returns to In Progress only once info.picRoomNumber has a value. StartedBy is kept
            // if set, but StartedUtc is reset each time.
            if (Room.Status != "Issue" && Room.Status != "Locked")
            {
                if (completed)
                {
                    if (Room.Status != "Completed")
                    {
                        Room.Status = "Completed";
                        Room.CompletedBy = Room.CompletedBy ?? AppSettings.Instance.Name;
                        Room.CompletedUtc = DateTime.UtcNow;
                    }
                }
                else
                {
                    if (Room.Status == "Completed" || Room.Status == "Pending")
                    {
                        if (JObject.GetValue<string>("info.picRoomNumber") != null)
                        {
                            Room.Status = "In Progress";
                            Room.StartedBy = Room.StartedBy ?? AppSettings.Instance.Name;
                            Room.StartedUtc = DateTime.UtcNow;
                        }
                    }
                }
            }
        }
    }
}
