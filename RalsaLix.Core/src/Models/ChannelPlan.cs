/*
 * A channel plan's SQLite row; its Id is set by the caller.
 */
using SQLite;

namespace RalsaLix.Core.Models
{
	public class ChannelPlan
	{
		[PrimaryKey]
		public int Id { get; set; }
		public string Name { get; set; }
		public string PlanType { get; set; }
		public int Sequence { get; set; }
	}
}
