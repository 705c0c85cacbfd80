using System;
using SQLite;

namespace RalsaLix.Core.Models
{
	/// <summary>
	/// One meter scan of a room's scan control; Readings holds a record line per channel.
	/// </summary>
	public class ChannelScan
	{
		[PrimaryKey, AutoIncrement]
		public int Id { get; set; }
		[Indexed]
		public string ScanItemId { get; set; }
		public int ChannelPlanId { get; set; }
		public int ChannelCount { get; set; }
		public decimal LowFrequency { get; set; }
		public decimal HighFrequency { get; set; }
		public DateTime StartTimeUtc { get; set; }
		public string Readings { get; set; }
		public bool IsSynced { get; set; }
	}
}
