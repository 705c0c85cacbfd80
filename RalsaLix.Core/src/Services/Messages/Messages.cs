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

	public class SyncStartedMesssage : MvxMessage
	{
		public SyncStartedMesssage(object sender) : base(sender) { }
	}

	public class SyncCompletedMesssage : MvxMessage
	{
		public SyncCompletedMesssage(object sender) : base(sender) { }
	}
}
