/*
 * One SQLite row per channel, linked to its plan through the indexed ChannelPlanId; SQLite assigns
 * Id on insert.
 */
using SQLite;

namespace RalsaLix.Core.Models
{
	public class Channel
	{
		[PrimaryKey, AutoIncrement]
		public int Id { get; set; }
		[Indexed]
		public int ChannelPlanId { get; set; }
		public int Index { get; set; }
		public string ChannelNumber { get; set; }
		public decimal Frequency { get; set; }
		public decimal Bandwidth { get; set; }
		public decimal VideoOffset { get; set; }
	}
}
