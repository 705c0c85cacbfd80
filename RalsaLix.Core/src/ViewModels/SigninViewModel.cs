/*
 * Binds the user name, password and error text. The command rejects empty fields before any server
 * call. Otherwise it stores whatever SigninService returns as the error, and only a null result
 * moves on to the hotel list.
 */
using System.Windows.Input;
using Cirrious.CrossCore;
using Cirrious.MvvmCross.ViewModels;
using RalsaLix.Common.ViewModels;

namespace RalsaLix.Core.ViewModels
{
	/// <summary>
	/// Signs in against the server; on success shows the hotel list, otherwise the reason.
	/// </summary>
	public class SigninViewModel : BaseViewModel
	{
		private string _userName;
		public string UserName
		{
			get { return _userName; }
			set { _userName = value; RaisePropertyChanged(() => UserName); }
		}

		private string _password;
		public string Password
		{
			get { return _password; }
			set { _password = value; RaisePropertyChanged(() => Password); }
		}

		private string _errorMessage;
		public string ErrorMessage
		{
			get { return _errorMessage; }
			set { _errorMessage = value; RaisePropertyChanged(() => ErrorMessage); }
		}

		private MvxCommand _signinCommand;
		public ICommand SigninCommand
		{
			get
			{
				// Created on first read and then reused, so every binding shares one command.
				_signinCommand = _signinCommand ?? new MvxCommand(DoSignin);
				return _signinCommand;
			}
		}

		private async void DoSignin()
		{
			// A null or empty value in either field stops here without calling the server.
			if (string.IsNullOrEmpty(UserName) || string.IsNullOrEmpty(Password))
			{
				ErrorMessage = "Enter your user name and password.";
				return;
			}

			Mvx.Trace("Signin: " + UserName);
			// The service returns null on success, which also clears any earlier error still
			// shown.
			ErrorMessage = await SigninService.Signin(UserName, Password);
			if (ErrorMessage != null)
				return;

			ShowViewModel<HomeViewModel>();
			Close();
		}
	}
}
