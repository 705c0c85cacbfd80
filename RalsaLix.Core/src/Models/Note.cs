/*
 * A hotel note's SQLite row; a deleted note keeps its row, flagged IsDeleted and unsynced, until
 * the server has been told.
 */
using System;
using SQLite;

namespace RalsaLix.Core.Models
{
	public class Note
	{
		[PrimaryKey]
		public string Id { get; set; }
		[Indexed]
		public string HotelId { get; set; }
		public string Type { get; set; }
		public string Text { get; set; }
		public string Who { get; set; }
		public DateTime CreatedDateTimeUtc { get; set; }
		public DateTime ModifiedDateTimeUtc { get; set; }
		public bool IsDeleted { get; set; }
		public bool IsSynced { get; set; }
	}
}
