using System.Net.Http;
using System.Threading.Tasks;

namespace RalsaLix.Core.Services
{
	/// <summary>
	/// Requests to AppSettings.Server carrying the AuthKey; a failed status throws
	/// HttpRequestException with the server's reason.
	/// </summary>
	public interface ISimpleRestService
	{
		Task<T> GetAsync<T>(string path);
		Task<T> PostAsync<T>(string path, object data);
		Task<string> PostAsync(string path, HttpContent content);
		/// <summary>
		/// Saves what the url serves under filename in the file store.
		/// </summary>
		Task DownloadFile(string url, string filename);
	}
}
