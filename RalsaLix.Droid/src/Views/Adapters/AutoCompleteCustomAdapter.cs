/*
 * Replaces the ArrayAdapter's prefix filter with a substring match that ignores case, run over the
 * full list given at construction. The filter computes matches in PerformFiltering and keeps them
 * in a field. PublishResults then swaps the adapter's contents for those matches.
 */
using System;
using System.Linq;
using Android.Views;
using Android.Widget;
using Java.Lang;

namespace RalsaLix.Droid.Views.Adapters
{
    /// <summary>
    /// Offers the list's entries that contain what is typed, whatever the case.
    /// </summary>
    public class AutoCompleteCustomAdapter : ArrayAdapter
    {
        /// <summary>
        /// The full list; the adapter's own contents shrink to each filter's matches, so matching
        /// always starts from this.
        /// </summary>
        private readonly string[] _items;
        private readonly ContainsFilter _filter;

        public AutoCompleteCustomAdapter(LayoutInflater inflater, int textViewResourceId, string[] items)
            : base(inflater.Context, textViewResourceId, items)
        {
            _items = items;
            _filter = new ContainsFilter(this);
        }

        public override Filter Filter
        {
            get { return _filter; }
        }

        private class ContainsFilter : Filter
        {
            private readonly AutoCompleteCustomAdapter _adapter;
            /// <summary>
            /// Shared between the two callbacks: Android runs PerformFiltering on a worker thread
            /// and PublishResults on the UI thread.
            /// </summary>
            private string[] _matches;

            public ContainsFilter(AutoCompleteCustomAdapter adapter)
            {
                _adapter = adapter;
            }

            protected override FilterResults PerformFiltering(ICharSequence constraint)
            {
                // A null constraint becomes empty, and an empty string is found at index 0 of
                // every item, so every item matches.
                var text = constraint == null ? "" : constraint.ToString();
                _matches = _adapter._items.Where(x => x.IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0).ToArray();
                // Only the count travels in FilterResults; the matches reach PublishResults
                // through _matches.
                return new FilterResults { Count = _matches.Length };
            }

            protected override void PublishResults(ICharSequence constraint, FilterResults results)
            {
                _adapter.Clear();
                _adapter.AddAll(_matches);
            }
        }
    }
}
