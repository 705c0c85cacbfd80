// Stand-in for the Android side of the MvvmCross and Acr plugins: the file store on the app's
// data folder, SQLite files under it, and the camera, gallery, barcode scanner and dialogs,
// which ask the host (a picture's file path, a scanned code, a pressed button).
using System;
using System.IO;
using System.Threading.Tasks;
using Acr.MvvmCross.Plugins.BarCodeScanner;
using Acr.MvvmCross.Plugins.UserDialogs;
using Android.App;
using Cirrious.MvvmCross.Community.Plugins.Sqlite;
using Cirrious.MvvmCross.Plugins.File;
using Cirrious.MvvmCross.Plugins.PictureChooser;

namespace Cirrious.MvvmCross.Plugins.File.Droid
{
    /// <summary>The file store whose root is the app's files folder: the host's data folder.</summary>
    public class MvxAndroidFileStore : MvxFileStore
    {
        public MvxAndroidFileStore() : base(AndroidHost.DataFolder)
        {
        }
    }
}

namespace Cirrious.MvvmCross.Community.Plugins.Sqlite.Droid
{
    public class MvxDroidSQLiteConnectionFactory : SQLiteConnectionFactory
    {
        public MvxDroidSQLiteConnectionFactory() : base(address => Path.Combine(AndroidHost.DataFolder, address))
        {
        }
    }
}

namespace Cirrious.MvvmCross.Plugins.PictureChooser.Droid
{
    /// <summary>The camera and gallery: the host answers with an image file's path.</summary>
    public class MvxPictureChooserTask : IMvxPictureChooserTask
    {
        public void TakePicture(int maxPixelDimension, int percentQuality, Action<Stream> pictureAvailable, Action assumeCancelled)
            => Choose("Camera: the path of the picture taken", pictureAvailable, assumeCancelled);

        public void ChoosePictureFromLibrary(int maxPixelDimension, int percentQuality, Action<Stream> pictureAvailable, Action assumeCancelled)
            => Choose("Gallery: the path of the picture chosen", pictureAvailable, assumeCancelled);

        private static void Choose(string prompt, Action<Stream> pictureAvailable, Action assumeCancelled)
        {
            AndroidHost.Ask(prompt).ContinueWith(answer => AndroidHost.Post(() =>
            {
                if (System.IO.File.Exists(answer.Result))
                    using (var stream = System.IO.File.OpenRead(answer.Result))
                        pictureAvailable(stream);
                else
                    assumeCancelled();
            }), TaskContinuationOptions.ExecuteSynchronously);
        }
    }
}

namespace Acr.MvvmCross.Plugins.UserDialogs.Droid
{
    public class DroidUserDialogService : IUserDialogService
    {
        public Task AlertAsync(string message, string title = null, string okText = "OK") => Show(message, title, okText, null);

        public Task<bool> ConfirmAsync(string message, string title = null, string okText = "OK", string cancelText = "Cancel")
            => Show(message, title, okText, cancelText);

        private static Task<bool> Show(string message, string title, string okText, string cancelText)
        {
            var answer = new TaskCompletionSource<bool>();
            var builder = new AlertDialog.Builder(AndroidHost.CurrentActivity).SetTitle(title).SetMessage(message)
                .SetPositiveButton(okText, (s, e) => answer.SetResult(true));
            if (cancelText != null)
                builder.SetNegativeButton(cancelText, (s, e) => answer.SetResult(false));
            builder.Create().Show();
            return answer.Task;
        }
    }
}

namespace Acr.MvvmCross.Plugins.BarCodeScanner.Droid
{
    /// <summary>The scanner: the host answers with the code read, or nothing.</summary>
    public class DroidBarCodeScanner : IBarCodeScanner
    {
        public async Task<BarCodeResult> ReadAsync()
        {
            var code = await AndroidHost.Ask("Scanner: the code read").ConfigureAwait(false);
            return new BarCodeResult { Success = !string.IsNullOrEmpty(code), Code = code };
        }
    }
}
