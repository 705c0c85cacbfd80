/*
 * A hotel room's SQLite row, keyed by its string Id and listed per hotel through the indexed
 * HotelId.
 */
using System;
using SQLite;

namespace RalsaLix.Core.Models
{
	public class HotelRoom
	{
		[PrimaryKey]
		public string Id { get; set; }
		[Indexed]
		public string HotelId { get; set; }
		public string RoomNumber { get; set; }
		public string Floor { get; set; }
		public string RoomTemplate { get; set; }
		/// <summary>
		/// Pending, In Progress, Completed, Issue or Locked.
		/// </summary>
		public string Status { get; set; }
		public string Json { get; set; }
		public string StartedBy { get; set; }
		public DateTime StartedUtc { get; set; }
		public string CompletedBy { get; set; }
		public DateTime CompletedUtc { get; set; }
		public string DndBy { get; set; }
		/// <summary>
		/// Nullable, unlike the other times, so a room can have no DndUntilUtc at all.
		/// </summary>
		public DateTime? DndUntilUtc { get; set; }
	}
}
