using SQLite;

namespace RalsaLix.Core.Models
{
	/// <summary>
	/// A photo or signature waiting to be uploaded.
	/// </summary>
	public class PhotoQueue
	{
		[PrimaryKey, AutoIncrement]
		public int Id { get; set; }
		public string RoomId { get; set; }
		public string Key { get; set; }
		public string Name { get; set; }
		public string Filename { get; set; }
	}
}
