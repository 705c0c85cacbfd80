namespace RalsaLix.Core.Services
{
	public enum SyncModes
	{
		/// <summary>Sends and fetches, as a screen starts.</summary>
		Normal,
		/// <summary>Only sends what is queued.</summary>
		Quick,
		/// <summary>Sends and fetches at once.</summary>
		Force
	}

	public enum FeedType
	{
		Power
	}

	/// <summary>
	/// A reading's status as the meter sends it: 0 failed, 1 passed.
	/// </summary>
	public enum ReadingStatus
	{
		KO = 0,
		OK = 1
	}

	/// <summary>
	/// Values match BluetoothMeterService's STATE_ constants.
	/// </summary>
	public enum BluetoothMeterState
	{
		None = 0,
		Listen = 1,
		Connecting = 2,
		Connected = 3
	}
}
