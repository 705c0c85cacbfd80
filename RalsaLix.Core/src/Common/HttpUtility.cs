/*
 * Parses a query string into name/value pairs, decoding '+' as a space and percent-escapes in both
 * names and values.
 */
using System;
using System.Collections.Specialized;

namespace RalsaLix.Core.Common
{
	public static class HttpUtility
	{
		/// <summary>
		/// "a=1&amp;b=x+y" gives a["a"]="1", a["b"]="x y"; a missing name reads as null.
		/// </summary>
		public static NameValueCollection ParseQueryString(string query)
		{
			var values = new NameValueCollection();
			foreach (var pair in query.TrimStart('?').Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
			{
				// Splitting into at most two parts keeps later '=' signs in the value, so "k=a=b"
				// gives "a=b".
				var parts = pair.Split(new[] { '=' }, 2);
				values.Add(Decode(parts[0]), parts.Length > 1 ? Decode(parts[1]) : "");
			}
			return values;
		}

		private static string Decode(string text)
		{
			// Replacing '+' first means "%2B" still decodes to a literal '+'.
			return Uri.UnescapeDataString(text.Replace('+', ' '));
		}
	}
}
