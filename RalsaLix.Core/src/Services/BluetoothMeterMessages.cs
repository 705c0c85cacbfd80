/*
 * Message types sent through the MvvmCross messenger to report a Bluetooth meter's state, its
 * device name, toast text, a found device's name and address, and bytes read or written. Each
 * constructor passes its sender to the MvxMessage base, so subscribers can see which object
 * published it, and copies its other arguments into settable properties.
 */
using Cirrious.MvvmCross.Plugins.Messenger;

namespace RalsaLix.Core.Services
{
	public class BluetoothMeterStateChangeMessage : MvxMessage
	{
		public BluetoothMeterState State { get; set; }

		public BluetoothMeterStateChangeMessage(object sender, BluetoothMeterState state) : base(sender)
		{
			State = state;
		}
	}

	public class BluetoothMeterDeviceNameMessage : MvxMessage
	{
		public string DeviceName { get; set; }

		public BluetoothMeterDeviceNameMessage(object sender, string deviceName) : base(sender)
		{
			DeviceName = deviceName;
		}
	}

	public class BluetoothMeterToastMessage : MvxMessage
	{
		public string Message { get; set; }

		public BluetoothMeterToastMessage(object sender, string message) : base(sender)
		{
			Message = message;
		}
	}

	public class BluetoothMeterDeviceMessage : MvxMessage
	{
		public string DeviceName { get; set; }
        public string DeviceAddress { get; set; }

        public BluetoothMeterDeviceMessage(object sender, string deviceName, string deviceAddress) : base(sender)
		{
			DeviceName = deviceName;
			DeviceAddress = deviceAddress;
		}
	}

	public class BluetoothMeterReadMessage : MvxMessage
	{
		/// <summary>
		/// Length is stored separately from the byte array, and nothing here checks that it matches
		/// Message.Length.
		/// </summary>
		public int Length { get; set; }
		public byte[] Message { get; set; }

		public BluetoothMeterReadMessage(object sender, int length, byte[] message) : base(sender)
		{
			Length = length;
			Message = message;
		}
	}

	public class BluetoothMeterWriteMessage : MvxMessage
	{
		public int Length { get; set; }
		public byte[] Message { get; set; }

		public BluetoothMeterWriteMessage(object sender, int length, byte[] message) : base(sender)
		{
			Length = length;
			Message = message;
		}
	}  
}
