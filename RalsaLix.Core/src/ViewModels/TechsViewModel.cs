/*
 * Lists each technician of the current hotel with a readable status line. Start loads the hotel
 * using the id stored in app settings, fetches its technicians and wraps each one in a
 * TechStatusItem. It then asks the hotel service for a normal sync. Nothing in this class reloads
 * the list after Start.
 */
using Cirrious.CrossCore;
using Cirrious.MvvmCross.ViewModels;
using RalsaLix.Common.ViewModels;
using RalsaLix.Core.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using Cirrious.MvvmCross.Plugins.Messenger;
using RalsaLix.Core.Services.Messages;
using RalsaLix.Core.Helpers;
using RalsaLix.Core.Services;

namespace RalsaLix.Core.ViewModels
{
    using Hotel = RalsaLix.Core.Models.Hotel;

    public class TechsViewModel : BaseViewModel
    {
        private Hotel _hotel;
        public Hotel Hotel
        {
            get { return _hotel; }
            set
            {
                _hotel = value;
                RaisePropertyChanged(() => Hotel);
            }
        }

        private IList<TechStatusItem> _techList;
        public IList<TechStatusItem> TechList
        {
            get { return _techList; }
            set
            {
                _techList = value;
                RaisePropertyChanged(() => TechList);
            }
        }

        public override void Start()
        {
            Mvx.Trace("HotelViewModel: Start");
            base.Start();

            LoadData();

            HotelService.Sync(HotelId, SyncModes.Normal);
        }

        private void LoadData()
        {
            Hotel = HotelService.Get(AppSettings.Instance.CurrentHotelId);
            HotelId = Hotel.Id;
            var techs = HotelService.GetHotelTechs(HotelId);

            // ToList materializes the projection once, so later enumeration by the view does not
            // rebuild the items.
            TechList = techs.Select(x => new TechStatusItem(x)).ToList();
        }
    }

    /// <summary>
    /// Turns one HotelTech into a display name and a status sentence; both are computed once, in
    /// the constructor.
    /// </summary>
    public class TechStatusItem
    {
        public string TechName { get; set; }
        public string Status { get; set; }

        public TechStatusItem(HotelTech tech)
        {
            TechName = tech.TechName;

            // The room id is the text after the last slash, so "rooms/12" gives "12". With no
            // slash, LastIndexOf returns -1, so the whole string is kept.
            var roomId = "Unknown";
            if (tech.RoomId != null)
                roomId = tech.RoomId.Substring(tech.RoomId.LastIndexOf("/")+1);
            
            // The check-in branch is tested first, so a tech with both times set shows as checked
            // in. Times are converted to local time for display.
            if (!tech.CheckedIn.HasValue && !tech.CheckedOut.HasValue)
                Status = "Not checked in";
            else if (tech.CheckedIn.HasValue)
                Status = string.Format("Checked in to room {0} at {1}", roomId, tech.CheckedIn.Value.ToLocalTime());
            else if (tech.CheckedOut.HasValue)
                Status = string.Format("Checked out of room {0} at {1}", roomId, tech.CheckedOut.Value.ToLocalTime());
        }
    }
}
