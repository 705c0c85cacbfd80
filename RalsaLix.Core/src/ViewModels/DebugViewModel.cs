/*
 * Declares a view model with no members of its own; all of its behaviour comes from BaseViewModel.
 */
using RalsaLix.Common.ViewModels;

namespace RalsaLix.Core.ViewModels
{
	public class DebugViewModel : BaseViewModel
	{
	}
}
