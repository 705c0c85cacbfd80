using Cirrious.MvvmCross.ViewModels;

namespace RalsaLix.Core.Interfaces
{
	/// <summary>
	/// Closes the screen that shows the view model.
	/// </summary>
	public interface IViewModelCloser
	{
		void RequestClose(MvxViewModel viewModel);
	}
}
