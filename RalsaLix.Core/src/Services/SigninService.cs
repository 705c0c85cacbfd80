/*
 * Posts the user name and password to /Api/Signin, copies the returned key, user name and name
 * into AppSettings, and reports any failure as text instead of throwing. IsSignedIn only checks
 * that a key is stored, so it is Signout, by clearing all three settings, that ends a session.
 */
using System;
using System.Threading.Tasks;
using Cirrious.CrossCore;
using RalsaLix.Core.Helpers;

namespace RalsaLix.Core.Services
{
	/// <summary>
	/// Signs in with the server and keeps the key, user name and name in AppSettings.
	/// </summary>
	public class SigninService : ISigninService
	{
		private readonly ISimpleRestService _restService;

		public SigninService(ISimpleRestService restService)
		{
			_restService = restService;
		}

		/// <summary>
		/// A null or empty key counts as signed out.
		/// </summary>
		public bool IsSignedIn
		{
			get { return !string.IsNullOrEmpty(AppSettings.Instance.AuthKey); }
		}

		public async Task<string> Signin(string userName, string password)
		{
			try
			{
				var response = await _restService.PostAsync<SigninResponse>("/Api/Signin", new { userName, password }).ConfigureAwait(false);
				AppSettings.Instance.AuthKey = response.AuthKey;
				AppSettings.Instance.UserName = response.UserName;
				AppSettings.Instance.Name = response.Name;
				// Null tells callers the sign-in worked; SigninViewModel checks its error text
				// against null.
				return null;
			}
			catch (Exception ex)
			{
				// Any exception, including the HttpRequestException the rest service throws on a
				// failed status, becomes the returned text, and the settings keep their earlier
				// values.
				Mvx.Warning("Signin failed: " + ex.Message);
				return "Sign in failed: " + ex.Message;
			}
		}

		public void Signout()
		{
			AppSettings.Instance.AuthKey = null;
			AppSettings.Instance.UserName = null;
			AppSettings.Instance.Name = null;
		}

		private class SigninResponse
		{
			public string AuthKey { get; set; }
			public string UserName { get; set; }
			public string Name { get; set; }
		}
	}
}
