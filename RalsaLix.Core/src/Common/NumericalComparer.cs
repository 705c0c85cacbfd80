using System;
using System.Collections.Generic;
using System.Linq;

namespace RalsaLix.Core.Common
{
	/// <summary>
	/// Orders strings by their leading number first ("2" and "2nd Floor" before "10" and "10th
	/// Floor"); strings without one, or with the same number, compare as text.
	/// </summary>
	public class NumericalComparer : IComparer<string>
	{
		public int Compare(string x, string y)
		{
			long a, b;
			var hasA = long.TryParse(new string((x ?? "").TakeWhile(char.IsDigit).ToArray()), out a);
			var hasB = long.TryParse(new string((y ?? "").TakeWhile(char.IsDigit).ToArray()), out b);
			if (hasA && hasB && a != b)
				return a.CompareTo(b);
			if (hasA != hasB)
				return hasA ? -1 : 1;
			return string.Compare(x, y, StringComparison.OrdinalIgnoreCase);
		}
	}
}
