/*
 * Contract for a cache of items of any type, stored under string keys and removable singly or all
 * at once.
 */
namespace RalsaLix.Core.Services
{
	public interface ICacheService
	{
		void Add<T>(string key, T item);
		T Get<T>(string key);
		void Remove(string key);
		void Clear();
	}
}
