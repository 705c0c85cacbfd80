/*
 * Every request goes through Send, which logs the method and URL, adds the AuthKey header, sends
 * with the client from HttpClientFactory.Get and throws on a non-success status. Paths are
 * appended to AppSettings.Server, while DownloadFile takes a full URL. Request bodies are
 * serialized to camel-cased JSON, and response bodies are read back with Json.NET defaults.
 */
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Cirrious.CrossCore;
using Cirrious.MvvmCross.Plugins.File;
using RalsaLix.Core.Helpers;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace RalsaLix.Core.Services
{
	public class SimpleRestService : ISimpleRestService
	{
		/// <summary>
		/// Camel case applies only to request bodies; responses are deserialized with default
		/// settings, which match property names regardless of case.
		/// </summary>
		private static readonly JsonSerializerSettings JsonSettings = new JsonSerializerSettings
		{
			ContractResolver = new CamelCasePropertyNamesContractResolver()
		};

		private readonly IMvxFileStore _fileStore;

		public SimpleRestService(IMvxFileStore fileStore)
		{
			_fileStore = fileStore;
		}

		public async Task<T> GetAsync<T>(string path)
		{
			// The path is appended unchanged, so it must begin with the slash that separates it
			// from Server, as "/Api/Signin" does.
			var response = await Send(new HttpRequestMessage(HttpMethod.Get, AppSettings.Instance.Server + path)).ConfigureAwait(false);
			return JsonConvert.DeserializeObject<T>(await response.Content.ReadAsStringAsync().ConfigureAwait(false));
		}

		public async Task<T> PostAsync<T>(string path, object data)
		{
			var content = new StringContent(JsonConvert.SerializeObject(data, JsonSettings), Encoding.UTF8, "application/json");
			return JsonConvert.DeserializeObject<T>(await PostAsync(path, content).ConfigureAwait(false));
		}

		public async Task<string> PostAsync(string path, HttpContent content)
		{
			var request = new HttpRequestMessage(HttpMethod.Post, AppSettings.Instance.Server + path) { Content = content };
			var response = await Send(request).ConfigureAwait(false);
			return await response.Content.ReadAsStringAsync().ConfigureAwait(false);
		}

		public async Task DownloadFile(string url, string filename)
		{
			var response = await Send(new HttpRequestMessage(HttpMethod.Get, url)).ConfigureAwait(false);
			var bytes = await response.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
			// The folder part of filename, for example "photos" for "photos/a.jpg", is created
			// before the bytes are written.
			_fileStore.EnsureFolderExists(System.IO.Path.GetDirectoryName(filename));
			_fileStore.WriteFile(filename, bytes);
		}

		private static async Task<HttpResponseMessage> Send(HttpRequestMessage request)
		{
			Mvx.Trace("Rest: " + request.Method + " " + request.RequestUri);
			// An empty header is sent when nobody is signed in and the key is null.
			request.Headers.Add("AuthKey", AppSettings.Instance.AuthKey ?? "");
			var response = await HttpClientFactory.Get().SendAsync(request).ConfigureAwait(false);
			if (!response.IsSuccessStatusCode)
			{
				var reason = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
				// The body is taken as the server's reason; an empty body falls back to the reason
				// phrase, giving for example "404 Not Found".
				throw new HttpRequestException((int)response.StatusCode + " " + (reason == "" ? response.ReasonPhrase : reason));
			}
			return response;
		}
	}
}
