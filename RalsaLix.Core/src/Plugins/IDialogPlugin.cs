/*
 * Dialog plugin contract: shows a time picker, passing the chosen time to successAction.
 */
using System;

namespace RalsaLix.Core.Plugins
{
	public interface IDialogPlugin
	{
		void ShowTimePicker(string title, TimeSpan currentTime, Action<TimeSpan> successAction);
	}
}
