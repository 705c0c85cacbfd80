using System;
using Cirrious.CrossCore.Platform;

namespace RalsaLix.Core.Services
{
	/// <summary>
	/// The trace behind Mvx.Trace; TraceAction, when set, also gets each line with its tag.
	/// </summary>
	public interface IDebugTrace : IMvxTrace
	{
		Action<MvxTraceLevel, string, string> TraceAction { get; set; }
	}
}
