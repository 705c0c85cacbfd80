// Stand-in for Acr.MvvmCross.Plugins.UserDialogs and .BarCodeScanner: the interfaces the
// core calls; the platform implements them.
using System.Threading.Tasks;

namespace Acr.MvvmCross.Plugins.UserDialogs
{
    public interface IUserDialogService
    {
        Task AlertAsync(string message, string title = null, string okText = "OK");
        Task<bool> ConfirmAsync(string message, string title = null, string okText = "OK", string cancelText = "Cancel");
    }
}

namespace Acr.MvvmCross.Plugins.BarCodeScanner
{
    public class BarCodeResult
    {
        public bool Success { get; set; }
        public string Code { get; set; }
    }

    public interface IBarCodeScanner
    {
        Task<BarCodeResult> ReadAsync();
    }
}
