/*
 * Version plugin contract; it declares no members.
 */
namespace RalsaLix.Core.Plugins
{
	public interface IVersionPlugin
	{
	}
}
