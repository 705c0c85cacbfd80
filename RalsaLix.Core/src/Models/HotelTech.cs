/*
 * SQLite row for a technician's latest check-in or check-out, sent by sync while IsSynced is
 * false.
 */
using System;
using SQLite;

namespace RalsaLix.Core.Models
{
	/// <summary>
	/// One technician's check-in state in one hotel.
	/// </summary>
	public class HotelTech
	{
		/// <summary>
		/// HotelService builds this as hotel id, "/techs/" and user name, giving one row per
		/// technician per hotel.
		/// </summary>
		[PrimaryKey]
		public string Id { get; set; }
		[Indexed]
		public string HotelId { get; set; }
		public string Email { get; set; }
		public string TechName { get; set; }
		public string RoomId { get; set; }
		public DateTime? CheckedIn { get; set; }
		public DateTime? CheckedOut { get; set; }
		public bool IsSynced { get; set; }
	}
}
