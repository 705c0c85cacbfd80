using MvvmValidation;

namespace RalsaLix.Core.Common
{
	public static class ValidationResultExtensions
	{
		/// <summary>
		/// The errors by property name, for views that bind Errors["RoomNumber"].
		/// </summary>
		public static ObservableDictionary<string, string> AsObservableDictionary(this ValidationResult result)
		{
			var dictionary = new ObservableDictionary<string, string>();
			foreach (var error in result.ErrorList)
				dictionary[(string)error.Target] = error.ErrorText;
			return dictionary;
		}
	}
}
