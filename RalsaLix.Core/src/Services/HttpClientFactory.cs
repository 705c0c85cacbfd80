/*
 * Replaceable factory for HttpClient; by default each call to Get creates a new client.
 */
using System;

namespace RalsaLix.Core.Services
{
	public static class HttpClientFactory
	{
		public static Func<System.Net.Http.HttpClient> Get { get; set; }

		static HttpClientFactory()
		{
			Get = () => new System.Net.Http.HttpClient();
		}
	}
}
