using System;
using System.Collections.Generic;
using System.Linq;
using Android.Views;
using Android.Widget;

namespace RalsaLix.Droid.Views.Adapters
{
    /// <summary>
    /// Offers the list's entries that contain what is typed, whatever the case.
    /// </summary>
    public class AutoCompleteCustomAdapter : ArrayAdapter
    {
        private readonly string[] _items;

        public AutoCompleteCustomAdapter(LayoutInflater inflater, int textViewResourceId, string[] items)
            : base(inflater.Context, textViewResourceId, items)
        {
            _items = items;
        }

        public override IEnumerable<object> Suggest(string text)
        {
            return _items.Where(x => x.IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0);
        }
    }
}
