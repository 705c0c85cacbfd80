/*
 * Wraps a private Dictionary so each indexer set, Add, Remove and Clear first changes it and then
 * raises CollectionChanged followed by PropertyChanged for "Item[]", letting bound views refresh.
 * The indexer reports Replace with the old pair when the key existed, else Add. Lookups, counts,
 * the key and value collections and enumeration pass straight to the inner dictionary and raise
 * nothing.
 */
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;

namespace RalsaLix.Core.Common
{
	/// <summary>
	/// A dictionary that announces each set: CollectionChanged's NewItems holds the KeyValuePair
	/// that was set. A missing key reads as default (null), it does not throw.
	/// </summary>
	public class ObservableDictionary<TKey, TValue> : IDictionary<TKey, TValue>, INotifyCollectionChanged, INotifyPropertyChanged
	{
		private readonly Dictionary<TKey, TValue> _dictionary;

		public ObservableDictionary()
		{
			_dictionary = new Dictionary<TKey, TValue>();
		}

		public ObservableDictionary(IDictionary<TKey, TValue> dictionary)
		{
			// Copies the entries, so later changes to the source are neither seen nor announced
			// here.
			_dictionary = new Dictionary<TKey, TValue>(dictionary);
		}

		public event NotifyCollectionChangedEventHandler CollectionChanged;
		public event PropertyChangedEventHandler PropertyChanged;

		public TValue this[TKey key]
		{
			get
			{
				TValue value;
				return _dictionary.TryGetValue(key, out value) ? value : default(TValue);
			}
			set
			{
				TValue old;
				// The old value is read before the write, since the Replace event needs it.
				var existed = _dictionary.TryGetValue(key, out old);
				_dictionary[key] = value;
				var item = new KeyValuePair<TKey, TValue>(key, value);
				// Setting "Floor" to "3" over "2" raises Replace with new ("Floor","3") and old
				// ("Floor","2"); a new key raises Add instead.
				OnChanged(existed
					? new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Replace, item, new KeyValuePair<TKey, TValue>(key, old))
					: new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, item));
			}
		}

		private void OnChanged(NotifyCollectionChangedEventArgs args)
		{
			CollectionChanged?.Invoke(this, args);
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Item[]"));
		}

		public void Add(TKey key, TValue value)
		{
			// Unlike the indexer, a duplicate key throws here before any event.
			_dictionary.Add(key, value);
			OnChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, new KeyValuePair<TKey, TValue>(key, value)));
		}

		public bool Remove(TKey key)
		{
			TValue old;
			// A missing key returns false and raises nothing.
			if (!_dictionary.TryGetValue(key, out old))
				return false;
			_dictionary.Remove(key);
			OnChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, new KeyValuePair<TKey, TValue>(key, old)));
			return true;
		}

		public void Clear()
		{
			_dictionary.Clear();
			// Reset carries no items, and it is raised even when the dictionary was already empty.
			OnChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
		}

		public bool ContainsKey(TKey key) => _dictionary.ContainsKey(key);
		public bool TryGetValue(TKey key, out TValue value) => _dictionary.TryGetValue(key, out value);
		public ICollection<TKey> Keys => _dictionary.Keys;
		public ICollection<TValue> Values => _dictionary.Values;
		public int Count => _dictionary.Count;
		public bool IsReadOnly => false;
		public void Add(KeyValuePair<TKey, TValue> item) => Add(item.Key, item.Value);
		public bool Contains(KeyValuePair<TKey, TValue> item) => ((ICollection<KeyValuePair<TKey, TValue>>)_dictionary).Contains(item);
		public void CopyTo(KeyValuePair<TKey, TValue>[] array, int arrayIndex) => ((ICollection<KeyValuePair<TKey, TValue>>)_dictionary).CopyTo(array, arrayIndex);
		/// <summary>
		/// Removes only when key and value both match, then raises Remove through Remove(key).
		/// </summary>
		public bool Remove(KeyValuePair<TKey, TValue> item) => Contains(item) && Remove(item.Key);
		public IEnumerator<KeyValuePair<TKey, TValue>> GetEnumerator() => _dictionary.GetEnumerator();
		IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
	}
}
