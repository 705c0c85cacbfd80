/*
 * Contract for talking to a meter over Bluetooth: connect to a device address, write a line of
 * text, read text back.
 */
using System.Threading.Tasks;

namespace RalsaLix.Core.Services
{
	public interface IBluetoothMeterService
	{
		BluetoothMeterState GetState();
		void Connect(string deviceAddress);
		void WriteLine(string s);
		Task<string> Read();
	}
}
