using SQLite;

namespace RalsaLix.Core.Models
{
	public class Hotel
	{
		[PrimaryKey]
		public string Id { get; set; }
		public string Name { get; set; }
		/// <summary>
		/// The client whose templates and popups the hotel's rooms use (Templates/&lt;client&gt;/).
		/// </summary>
		public string Client { get; set; }
		/// <summary>
		/// Semicolon-separated template keys.
		/// </summary>
		public string Templates { get; set; }
	}
}
