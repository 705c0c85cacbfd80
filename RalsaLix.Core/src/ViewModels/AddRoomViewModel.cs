/*
 * A view model for adding one or more rooms to a hotel from a typed room list and a chosen layout
 * template. Init or ReloadFromBundle supplies the hotel id in Navigation, and Start then calls
 * LoadData, which builds the template picker list. DoSave validates the input and expands
 * comma-separated entries and numeric ranges into room ids. It creates each room that does not
 * already exist, derives its floor label from the template's floor offset, and closes the screen
 * once every entry has been handled.
 */
using Cirrious.MvvmCross.ViewModels;
using RalsaLix.Common.ViewModels;
using System.Collections.Generic;
using System.Linq;
using RalsaLix.Core.Models;
using RalsaLix.Core.Common;
using MvvmValidation;
using System.Windows.Input;

namespace RalsaLix.Core.ViewModels
{
    public class AddRoomViewModel : BaseViewModel
    {
        /// <summary>
        /// Must run before Start, because LoadData reads Navigation.Id to find the hotel.
        /// </summary>
        public void Init(Nav navigation)
        {
            this.Navigation = navigation;
        }
        public Nav Navigation { get; set; }

        IList<string>           _templateNames;
        IDictionary<string,string> _templateMap;

        /// <summary>
        /// Loading here relies on Navigation already being set by Init or by ReloadFromBundle.
        /// </summary>
        public override void Start()
        {
            Cirrious.CrossCore.Mvx.Trace("AddRoomViewModel: Start");
            base.Start();
            this.LoadData();
        }

        protected override void SaveStateToBundle(IMvxBundle bundle)
        {
            base.SaveStateToBundle(bundle);
            // Persists the hotel id so that a restored screen can run LoadData again without going
            // back through Init.
            bundle.Write(this.Navigation);
        }
        protected override void ReloadFromBundle(IMvxBundle state)
        {
            base.ReloadFromBundle(state);
            this.Navigation = state.Read<Nav>();
        }

        /// <summary>
        /// Each key in the hotel's ';'-separated Templates string is mapped to a display name. The
        /// name comes from the template's "name" field or, failing that, from the key with
        /// "survey", "layout" and ".json" removed, so "surveyRoom.json" becomes "Room". When two
        /// keys share a name, only the first is kept.
        /// </summary>
        void LoadData()
        {
            this.Hotel = this.HotelService.Get(this.Navigation.Id);
            var templates = new List<string>(this.Hotel.Templates.Split(';'));

            _templateNames = new List<string>();
            _templateMap   = new Dictionary<string,string>();

            foreach (var key in templates)
            {
                var name = (string)this.HotelService.GetTemplate(this.Hotel, key)["name"];
                if (name == null)
                    name = key.Replace("survey", "").Replace("layout", "").Replace(".json", "");
                if (!_templateMap.ContainsKey(name))
                {
                    _templateMap.Add(name, key);
                    _templateNames.Add(name);
                }
            }
            // The leading empty entry gives the picker a blank choice, which DoSave treats as no
            // template selected.
            _templateNames.Insert(0, "");
        }

        private RalsaLix.Core.Models.Hotel _hotel;
        public RalsaLix.Core.Models.Hotel Hotel
        {
            get { return _hotel; }
            set 
            {
                _hotel = value;
                RaisePropertyChanged(() => Hotel);
            }
        }    

        private string _roomNumber;
        public string RoomNumber
        {
            get { return _roomNumber; }
            set
            {
                _roomNumber = value;
                RaisePropertyChanged(() => RoomNumber);
            }
        }

        private string _roomTemplate;
        public string RoomTemplate
        {
            get { return _roomTemplate; }
            set
            {
                _roomTemplate = value;
                RaisePropertyChanged(() => RoomTemplate);
            }
        }

        private bool _templateRequiredVisible = false;
        public bool TemplateRequiredVisible
        {
            get { return _templateRequiredVisible; }
            set
            {
                _templateRequiredVisible = value;
                 RaisePropertyChanged(() => TemplateRequiredVisible);
            }
        }

        /// <summary>
        /// Builds a new array from the names list on every read, so LoadData must have run first.
        /// </summary>
        public string[] RoomTemplates
        {
            get { return _templateNames.ToArray(); }
        }

        private string _errorMessage;
        public string ErrorMessage
        {
            get { return _errorMessage; }
            set
            {
                _errorMessage = value;
                RaisePropertyChanged(() => ErrorMessage);
            }
        }

        private ObservableDictionary<string, string> _errors;
        public ObservableDictionary<string, string> Errors
        {
            get { return _errors; }
            set
            {
                _errors = value;
                RaisePropertyChanged(() => Errors);
            }
        }

        private MvxCommand _saveCommand;
        public ICommand SaveCommand
        {
            get
            {
                _saveCommand = _saveCommand ?? new MvxCommand(DoSave);
                return _saveCommand;
            }
        }

        /// <summary>
        /// Validate runs before the template check so Errors is refreshed even when the template is
        /// also missing. The template flag is reset on each save so an earlier warning clears.
        /// </summary>
        private void DoSave()
        {
            // Basic validations
            bool isValid = Validate();

            TemplateRequiredVisible = false;
            if (string.IsNullOrEmpty(RoomTemplate))
            {
                TemplateRequiredVisible = true;
                isValid = false;
            }

            if (!isValid)
                return;

            // For "201-203,Suite A,,105" the entries are "201-203", "Suite A" and "105", because
            // the empty entry is dropped.
            var roomNumbers = RoomNumber.Split(new string[]{","}, System.StringSplitOptions.RemoveEmptyEntries);

            foreach (var roomNumberString in roomNumbers)
            {
                int firstRoom, lastRoom;
                if (roomNumberString.Contains("-"))
                {
                    // Only the first two parts are used, so "1-2-3" gives 1 to 2. A reversed range
                    // such as "210-201" makes the loop below add nothing.
                    var rooms = roomNumberString.Split(new string[]{"-"}, System.StringSplitOptions.RemoveEmptyEntries);
                    if (rooms.Length < 2
                        || !int.TryParse(rooms[0], out firstRoom)
                        || !int.TryParse(rooms[1], out lastRoom))
                    {
                        // Returning here skips Close, but rooms created for earlier entries have
                        // already been added.
                        ErrorMessage = "Invalid syntax. Room ranges must be numeric (e.g., 201-210): " + roomNumberString;
                        return;
                    }
                }
                else if (int.TryParse(roomNumberString, out firstRoom))
                {
                    lastRoom = firstRoom;
                }
                else 
                {
                    // A non-numeric entry becomes the single pass i = 0, which the loop below
                    // treats as "use the typed text".
                    firstRoom = 0;
                    lastRoom = 0;
                }

                for (int i=firstRoom; i<=lastRoom; i++)
                {
                    string roomId;
                    string roomString;
                    // A zero start marks a text entry. Its id uses the cleaned text, while its
                    // RoomNumber keeps the text as typed.
                    if (firstRoom == 0)
                    {
                        roomString = roomNumberString;
                        roomId = this.Hotel.Id + "/rooms/" + Utils.CleanId(roomNumberString);
                    }
                    else
                    {
                        roomString = i.ToString();
                        roomId = this.Hotel.Id+"/rooms/"+i;
                    }

                    // create a room if it doesn't exist.
                    var hotelRoom = HotelService.GetRoom(roomId);
                    // Rooms that already exist are left untouched, so re-entering a range only
                    // adds the missing ones.
                    if (hotelRoom == null)
                    {
                        // RoomTemplate holds a display name from RoomTemplates, which is
                        // translated back to the template key stored on the room.
                        var templateKey = _templateMap[RoomTemplate];

                        var template = HotelService.GetTemplate(this.Hotel, templateKey);
                        var floor = template.GetValue<string>("floor");
                        if (floor == null)
                            floor = RoomTemplate;
                        // An offset that reads as 0 falls back to 100, rooms per floor.
                        var floorOffset = template.GetValue<int>("floorOffset");
                        if (floorOffset == 0)
                            floorOffset = 100;
                        var floorString = floor;
                        int roomNum;
                        // Numeric rooms always get a computed floor label. The template's "floor"
                        // value, or the template name, is used only for text rooms.
                        if (int.TryParse(roomString, out roomNum)) 
                        {
                            // With offset 100, 305 gives floor 3 and "3rd Floor", 1205 gives 12
                            // and "12th Floor" because 11 to 13 keep "th", and 2105 gives 21 and
                            // "21st Floor".
                            var floorNumber = roomNum / floorOffset;
                            var floorSuffix = "th";
                            if (floorNumber<11 || floorNumber>13)
                            {
                                switch (floorNumber % 10) {
                                    case 1: floorSuffix = "st"; break;
                                    case 2: floorSuffix = "nd"; break;
                                    case 3: floorSuffix = "rd"; break;
                                    default: floorSuffix = "th"; break;
                                }
                            };
                            floorString = floorNumber + floorSuffix + " Floor";
                        }

                        hotelRoom = new HotelRoom {
                                        Id = roomId, 
                                        HotelId = this.Hotel.Id,
                                        RoomNumber = roomString, 
                                        RoomTemplate = templateKey,
                                        Floor = floorString,
                                        Status = "Pending"
                                    };
                        HotelService.AddRoom(hotelRoom);
                    }
                }
            }

            // Reached only when every entry parsed, so a range syntax error keeps the screen open
            // with ErrorMessage shown.
            Close();
        }

        /// <summary>
        /// Only RoomNumber is checked here. The result replaces Errors so bound views show the
        /// per-field messages.
        /// </summary>
        private bool Validate()
        {
            var helper = new ValidationHelper();
            helper.AddRequiredRule(() => RoomNumber, "Room Number is required.");

            var result = helper.ValidateAll();
            Errors = result.AsObservableDictionary();
            return result.IsValid;
        }

        /// <summary>
        /// The navigation parameter carries only the hotel id, and it is also what gets written to
        /// the state bundle.
        /// </summary>
        public class Nav
        {
            public string Id { get; set; }
        }
    }
}
