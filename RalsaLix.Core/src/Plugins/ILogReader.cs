/*
 * Log reader contract whose ReadAll returns the log as one string.
 */
namespace RalsaLix.Core.Plugins
{
	public interface ILogReader
	{
		string ReadAll();
	}
}
