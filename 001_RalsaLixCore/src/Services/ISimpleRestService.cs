using System.Threading.Tasks;

namespace RalsaLix.Core.Services
{
	public interface ISimpleRestService
	{
		/// <summary>
		/// Saves what the url serves under filename in the file store.
		/// </summary>
		Task DownloadFile(string url, string filename);
	}
}
