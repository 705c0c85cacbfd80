/*
 * In-memory cache that maps string keys to objects of any type. Get casts the stored object to the
 * type the caller asks for, and Remove treats a trailing "*" as a prefix match.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cirrious.CrossCore;
using RalsaLix.Core.Models;

namespace RalsaLix.Core.Services
{
	public class CacheService : ICacheService
	{
		private IDictionary<string, object> _cache = new Dictionary<string, object>();

		public void Add<T>(string key, T item)
		{
			_cache[key] = item;
		}

		public T Get<T>(string key)
		{
			// A missing key throws KeyNotFoundException, and asking for the wrong T throws
			// InvalidCastException.
			return (T)_cache[key];
		}

		public void Remove(string key)
		{
			if (key.EndsWith("*"))
			{
				var k = key.Substring(0, key.Length - 1);
				// The keys are copied with ToList, because removing entries while enumerating the
				// live key collection would throw.
				foreach (var s in _cache.Keys.ToList())
				{
					if (s.StartsWith(k))
					{
						_cache.Remove(s);
					}
				}
			}
			else
			{
				_cache.Remove(key);
			}
		}

		public void Clear()
		{
			_cache.Clear();
		}
	}
}
