/*
 * Builds the signed-in account for the navigation drawer header from app settings. It returns null
 * when there is no auth key, and it never sets the image fields.
 */
using RalsaLix.Core.Helpers;

namespace RalsaLix.Droid.Views
{
    public class SelvarixAccount
    {
        public string Name { get; set; }
        public string Email { get; set; }
        public string ImageUrl { get; set; }
        public string CoverUrl { get; set; }
    }

    public class AccountUtils
    {
        public static SelvarixAccount GetActiveAccount()
        {
            if (string.IsNullOrEmpty(AppSettings.Instance.AuthKey))
                return null;
            else
                return new SelvarixAccount { Name = AppSettings.Instance.Name, Email = AppSettings.Instance.UserName };
        }
    }
}
