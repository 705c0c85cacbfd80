/*
 * Messenger messages that carry nothing beyond their sender. They announce that hotels, rooms,
 * notes or messages changed, or that a sync started or completed. A subscriber that needs the new
 * data must fetch it from the services itself.
 */
using Cirrious.MvvmCross.Plugins.Messenger;

namespace RalsaLix.Core.Services.Messages
{
	public class HotelsChangedMessage : MvxMessage
	{
		public HotelsChangedMessage(object sender) : base(sender) { }
	}

	public class RoomsChangedMessage : MvxMessage
	{
		public RoomsChangedMessage(object sender) : base(sender) { }
	}

	public class NotesChangedMessage : MvxMessage
	{
		public NotesChangedMessage(object sender) : base(sender) { }
	}

	public class MessagesChangedMessage : MvxMessage
	{
		public MessagesChangedMessage(object sender) : base(sender) { }
	}

	public class SyncStartedMessage : MvxMessage
	{
		public SyncStartedMessage(object sender) : base(sender) { }
	}

	public class SyncCompletedMessage : MvxMessage
	{
		public SyncCompletedMessage(object sender) : base(sender) { }
	}
}
