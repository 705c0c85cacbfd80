/*
 * Signature capture view model. Init receives a room id, a key and a name, and Start loads the
 * room. SaveSignature writes the image bytes to a new file, publishes SignatureSavedMessage with
 * the navigation values and the file path, and then closes the view.
 */
using System;
using System.Linq;
using Cirrious.CrossCore;
using Cirrious.MvvmCross.Plugins.File;
using Cirrious.MvvmCross.ViewModels;
using RalsaLix.Common.ViewModels;
using RalsaLix.Core.Common;
using RalsaLix.Core.Models;
using RalsaLix.Core.Services;
using RalsaLix.Core.Services.Messages;

namespace RalsaLix.Core.ViewModels
{
	public class SignatureViewModel : BaseViewModel
	{
		public class Nav
		{
			public string RoomId { get; set; }
			public string Key { get; set; }
			public string Name { get; set; }
		}

		public SignatureViewModel.Nav Navigation { get; set; }

		public void Init(SignatureViewModel.Nav navigation)
		{
			Navigation = navigation;
		}

		public override void Start()
		{
			LoadData();
		}

		public void LoadData()
		{
			Room = HotelService.GetRoom(Navigation.RoomId);
		}

		public HotelRoom Room { get; set; }

		public void SaveSignature(System.IO.MemoryStream memoryStream)
		{
			var fileService = Mvx.Resolve<IMvxFileStore>();

			var fileName = Guid.NewGuid().ToString("D") + ".jpg";
			// Files are spread across subfolders named by the first two characters of the GUID.
			// For example, a file named "3f2a….jpg" goes into Images/Photos/3f.
			var subfolder = fileName.Substring(0, 2);
			var folder = fileService.PathCombine("Images/Photos", subfolder);
			fileService.EnsureFolderExists(folder);

			var photoFilename = fileService.PathCombine(folder, fileName);
			fileService.WriteFile(photoFilename, memoryStream.ToArray());

			Messenger.Publish(new SignatureSavedMessage(this, Navigation.RoomId, Navigation.Key, Navigation.Name, photoFilename));
			Close();
		}
	}
}
