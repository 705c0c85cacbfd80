using System;
using System.Threading;
using System.Threading.Tasks;

namespace RalsaLix.Core.Helpers
{
	/// <summary>
	/// A portable timer: calls back with the state after dueTime ms, then every period ms, until
	/// Cancel.
	/// </summary>
	public sealed class Timer : CancellationTokenSource
	{
		public Timer(Action<object> callback, object state, int dueTime, int period)
		{
			Task.Run(async () =>
			{
				try
				{
					await Task.Delay(dueTime, Token).ConfigureAwait(false);
					while (!IsCancellationRequested)
					{
						callback(state);
						await Task.Delay(period, Token).ConfigureAwait(false);
					}
				}
				catch (OperationCanceledException)
				{
				}
			});
		}
	}
}
