using System.Threading.Tasks;

namespace RalsaLix.Core.Services
{
	public interface ISigninService
	{
		bool IsSignedIn { get; }
		/// <summary>
		/// Null when signed in, else the reason.
		/// </summary>
		Task<string> Signin(string userName, string password);
		void Signout();
	}
}
