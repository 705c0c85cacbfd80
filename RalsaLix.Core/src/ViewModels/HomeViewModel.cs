/*
 * Home screen view model. Start loads the hotel list from HotelService and then asks for a normal
 * sync. While subscribed, it reloads the list on the main thread whenever a HotelsChangedMessage
 * arrives. Choosing a hotel stores that hotel's id in AppSettings and then shows HotelViewModel,
 * which reads the same id when it loads.
 */
using System.Collections.Generic;
using Cirrious.CrossCore;
using Cirrious.MvvmCross.Plugins.Messenger;
using Cirrious.MvvmCross.ViewModels;
using RalsaLix.Common.ViewModels;
using RalsaLix.Core.Helpers;
using RalsaLix.Core.Models;
using RalsaLix.Core.Services;
using RalsaLix.Core.Services.Messages;

namespace RalsaLix.Core.ViewModels
{
	public class HomeViewModel : BaseViewModel
	{
		private MvxSubscriptionToken _token;

		public override void Start()
		{
			base.Start();
			LoadData();

			HotelService.Sync(HotelId, SyncModes.Normal);
		}

		private void LoadData()
		{
			HotelList = HotelService.List();
		}

		private IList<Models.Hotel> _hotelList;

		public IList<Models.Hotel> HotelList
		{
			get { return _hotelList; }
			set
			{
				_hotelList = value;
				RaisePropertyChanged(() => HotelList);
			}
		}

		public System.Windows.Input.ICommand ShowHotelCommand
		{
			get
			{
				// A new command is built on every get. The item passed in must not be null, or
				// item.Id throws.
				return new MvxCommand<Models.Hotel>(item =>
				{
					AppSettings.Instance.CurrentHotelId = item.Id;
					ShowViewModel<HotelViewModel>();
				});
			}
		}

		public void SubscribeEvents()
		{
			// Returning early keeps repeated calls to a single subscription.
			if (_token != null)
			{
				return;
			}
			_token = Messenger.SubscribeOnMainThread<HotelsChangedMessage>(OnHotelsChanged);
		}

		private void OnHotelsChanged(HotelsChangedMessage message)
		{
			Mvx.Trace("Home: OnHotelsChanged");
			LoadData();
		}

		public void UnsubscribeEvents()
		{
			Messenger.Unsubscribe<HotelsChangedMessage>(_token);
			_token = null;
		}
	}
}
