/*
 * Bluetooth plugin contract with one call, ConnectAsync, awaited as a task.
 */
using System.Threading.Tasks;

namespace RalsaLix.Core.Plugins
{
	public interface IBluetoothPlugin
	{
		Task ConnectAsync();
	}
}
