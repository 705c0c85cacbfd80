/*
 * Hotel screen view model. LoadData reads the current hotel id from AppSettings and then loads the
 * hotel and its rooms from HotelService. Setting RoomList rebuilds Floors, restores the remembered
 * floor, filters RoomsOnFloor, and publishes FloorsChanged and CurrentFloorChanged. Resume reloads
 * the data and requests a sync. While subscribed, a RoomsChangedMessage reloads everything. The
 * commands open the room, add-room, technicians and daily report view models.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cirrious.CrossCore;
using Cirrious.MvvmCross.Plugins.Messenger;
using Cirrious.MvvmCross.ViewModels;
using RalsaLix.Common.ViewModels;
using RalsaLix.Core.Common;
using RalsaLix.Core.Helpers;
using RalsaLix.Core.Models;
using RalsaLix.Core.Services;
using RalsaLix.Core.Services.Messages;

namespace RalsaLix.Core.ViewModels
{
	public class HotelViewModel : BaseViewModel
	{
		private MvxSubscriptionToken _token;

		public void Resume()
		{
			Mvx.Trace("HotelViewModel: Resume");
			LoadData();
			HotelService.Sync(HotelId, SyncModes.Normal);
		}

		private void LoadData()
		{
			// HotelId must be set before RoomList, because the RoomList and CurrentFloor setters
			// use it to read and store the remembered floor.
			HotelId = AppSettings.Instance.CurrentHotelId;
			Hotel = HotelService.Get(HotelId);
			RoomList = HotelService.RoomList(HotelId);
		}

		private Models.Hotel _hotel;

		public Models.Hotel Hotel
		{
			get { return _hotel; }
			set
			{
				_hotel = value;
				RaisePropertyChanged(() => Hotel);
			}
		}

		private IList<HotelRoom> _roomList;

		public IList<HotelRoom> RoomList
		{
			get { return _roomList; }
			set
			{
				_roomList = value;
				// Floors holds the distinct Floor values sorted with NumericalComparer, followed
				// by four status filters. For example, rooms on floors 2, 2 and 3 give 2, 3, then
				// the four "All ..." entries.
				var floors = RoomList.Select(x => x.Floor).Distinct().OrderBy(x => x, new NumericalComparer()).ToList();
				floors.Insert(floors.Count, "All Pending");
				floors.Insert(floors.Count, "All In Progress");
				floors.Insert(floors.Count, "All Completed");
				floors.Insert(floors.Count, "All Issue");
				Floors = floors.ToArray();
				// A floor remembered in AppSettings is used first. Otherwise the first entry is
				// used: a real floor, or "All Pending" when there are no rooms.
				CurrentFloor = AppSettings.Instance.GetCurrentFloor(HotelId) ?? Floors.First();
				RaisePropertyChanged(() => RoomList);
			}
		}

		private string[] _floors;

		public string[] Floors
		{
			get { return _floors; }
			set
			{
				_floors = value;
				RaisePropertyChanged(() => Floors);
				Messenger.Publish(new FloorsChanged(this, Floors));
			}
		}

		private string _currentFloor;

		public string CurrentFloor
		{
			get { return _currentFloor; }
			set
			{
				_currentFloor = value;
				AppSettings.Instance.SetCurrentFloor(HotelId, value);
				if (CurrentFloor.StartsWith("All"))
				{
					// "All In Progress" becomes the status "In Progress", which is then matched
					// exactly against each room's Status.
					var status = CurrentFloor.Replace("All ", "");
					RoomsOnFloor =
						RoomList.Where(x => x.Status == status).OrderBy(x => x.RoomNumber, new NumericalComparer()).ToList();
				}
				else
				{
					RoomsOnFloor = RoomList.Where(x => x.Floor == CurrentFloor).OrderBy(x => x.RoomNumber, new NumericalComparer()).ToList();
				}

				RaisePropertyChanged(() => CurrentFloor);
				Messenger.Publish(new CurrentFloorChanged(this, CurrentFloor, FloorIndex));
			}
		}

		public int FloorIndex
		{
			get
			{
				var index = Array.IndexOf(Floors, CurrentFloor);
				// If CurrentFloor is not in Floors, for example a remembered floor that no longer
				// has any rooms, the index falls back to 0.
				if (index < 0) index = 0;
				return index;
			}
		}

		private IList<HotelRoom> _roomsOnFloor;

		public IList<HotelRoom> RoomsOnFloor
		{
			get { return _roomsOnFloor; }
			set
			{
				_roomsOnFloor = value;
				RaisePropertyChanged(() => RoomsOnFloor);
			}
		}

		public void SubscribeEvents()
		{
			if (_token != null)
			{
				return;
			}
			_token = Messenger.SubscribeOnMainThread<RoomsChangedMessage>(OnRoomsChanged);
		}

		private void OnRoomsChanged(RoomsChangedMessage message)
		{
			Mvx.Trace("Hotel: OnRoomsChanged");
			LoadData();
		}

		public void UnsubscribeEvents()
		{
			Messenger.Unsubscribe<RoomsChangedMessage>(_token);
			_token = null;
		}

		public System.Windows.Input.ICommand ShowRoomCommand
		{
			get { return new MvxCommand<HotelRoom>(item => ShowViewModel<RoomViewModel>(new RoomViewModel.Nav { Id = item.Id })); }
		}

		private MvxCommand _addRoomCommand;

		public System.Windows.Input.ICommand AddRoomCommand
		{
			get
			{
				// The add-room command is created once and reused; the other commands are rebuilt
				// on every get.
				_addRoomCommand = _addRoomCommand ?? new MvxCommand(DoAddRoom);
				return _addRoomCommand;
			}
		}

		public System.Windows.Input.ICommand ShowTechsListCommand
		{
			get { return new MvxCommand(() => ShowViewModel<TechsViewModel>()); }
		}

		public System.Windows.Input.ICommand ShowDailyReportCommand
		{
			get { return new MvxCommand(() => ShowViewModel<DailyReportViewModel>()); }
		}

		void DoAddRoom()
		{
			// Hotel must already be loaded, because its Id becomes the navigation parameter.
			ShowViewModel<AddRoomViewModel>(new AddRoomViewModel.Nav { Id = Hotel.Id });
		}
	}
}
