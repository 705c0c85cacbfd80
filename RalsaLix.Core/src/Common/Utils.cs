using System.Text.RegularExpressions;

namespace RalsaLix.Core.Common
{
	public static class Utils
	{
		/// <summary>
		/// Makes text safe inside an id: each run of characters other than letters, digits, '/',
		/// '-' and '_' becomes one '-', and none is left at the ends ("Lobby Bar #2" gives
		/// "Lobby-Bar-2"). An id already clean comes back the same.
		/// </summary>
		public static string CleanId(string id)
		{
			return Regex.Replace(id, "[^A-Za-z0-9/_-]+", "-").Trim('-');
		}
	}
}
