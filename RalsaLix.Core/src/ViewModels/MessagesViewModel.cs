/*
 * Message board view model for the current hotel. Start loads the hotel and its messages,
 * subscribes to MessagesChangedMessage so the list reloads on the main thread, and then requests a
 * normal sync. AddMessageCommand turns the typed Text into a Message stamped with the user's email
 * and name from AppSettings and the UTC time. It then clears the input, stores the message through
 * HotelService and sends a notification.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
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
	public class MessagesViewModel : BaseViewModel
	{
		private MvxSubscriptionToken _token;

		public override void Start()
		{
			Mvx.Trace("MessagesViewModel: Start");
			base.Start();

			LoadData();
			SubscribeEvents();
			// Because the subscription already exists at this point, any MessagesChangedMessage
			// published during the sync reaches OnMessagesChanged.
			HotelService.Sync(HotelId, SyncModes.Normal);
		}

		private void LoadData()
		{
			Hotel = HotelService.Get(AppSettings.Instance.CurrentHotelId);
			// HotelId is taken from the loaded hotel. If Get returns null, this line throws and
			// MessagesList is not loaded.
			HotelId = Hotel.Id;
			MessagesList = HotelService.MessagesList(HotelId);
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

		private string _text;

		public string Text
		{
			get { return _text; }
			set
			{
				_text = value;
				RaisePropertyChanged(() => Text);
			}
		}

		private IList<Message> _messagesList;

		public IList<Message> MessagesList
		{
			get { return _messagesList; }
			set
			{
				_messagesList = value;
				RaisePropertyChanged(() => MessagesList);
			}
		}

		public void SubscribeEvents()
		{
			if (_token != null)
			{
				return;
			}
			_token = Messenger.SubscribeOnMainThread<MessagesChangedMessage>(OnMessagesChanged);
		}

		private void OnMessagesChanged(MessagesChangedMessage message)
		{
			Mvx.Trace("MessagesViewModel: OnMessagesChanged");
			LoadData();
		}

		public void UnsubscribeEvents()
		{
			Messenger.Unsubscribe<MessagesChangedMessage>(_token);
			_token = null;
		}

		private MvxCommand _addMessageCommand;

		public System.Windows.Input.ICommand AddMessageCommand
		{
			get
			{
				_addMessageCommand = _addMessageCommand ?? new MvxCommand(DoAddMessage);
				return _addMessageCommand;
			}
		}

		private void DoAddMessage()
		{
			// Null or empty text sends nothing.
			if (string.IsNullOrEmpty(Text))
				return;

			var message =
				new Message
				{
					HotelId = AppSettings.Instance.CurrentHotelId,
					SenderEmail = AppSettings.Instance.UserName,
					SenderName = AppSettings.Instance.Name,
					SentDateTime = DateTime.UtcNow,
					Text = Text
				};
			// Text is cleared before the message is stored, so the input empties right away; the
			// Message object has already captured the text.
			Text = "";
			HotelService.AddMessage(message);
			HotelService.SendNotification(message);
		}
	}
}
