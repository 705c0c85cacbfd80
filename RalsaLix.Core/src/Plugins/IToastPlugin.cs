/*
 * Toast plugin contract with a short and a long display call.
 */
namespace RalsaLix.Core.Plugins
{
	public interface IToastPlugin
	{
		void Show(string text);
		void ShowLong(string text);
	}
}
