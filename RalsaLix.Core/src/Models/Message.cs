/*
 * A hotel's message as a SQLite row; IsSynced stays false until the message has been sent to the
 * server.
 */
using System;
using SQLite;

namespace RalsaLix.Core.Models
{
	public class Message
	{
		[PrimaryKey]
		public string Id { get; set; }
		[Indexed]
		public string HotelId { get; set; }
		public string SenderEmail { get; set; }
		public string SenderName { get; set; }
		public DateTime SentDateTime { get; set; }
		public string Text { get; set; }
		public bool IsSynced { get; set; }
	}
}
