using SQLite;

namespace RalsaLix.Core.Models
{
	/// <summary>
	/// A room's unsent change, keyed by the room's id: Json holds the changed parts, NewJson a
	/// whole room added here.
	/// </summary>
	public class RoomChange
	{
		[PrimaryKey]
		public string Id { get; set; }
		public string HotelId { get; set; }
		public string Json { get; set; }
		public string NewJson { get; set; }
	}
}
