/*
 * Shows one picture with a caption. When the view model is shown, MvvmCross passes a Nav object to
 * Init, which copies its caption and image path into the properties the view reads.
 */
using Cirrious.CrossCore;
using Cirrious.MvvmCross.ViewModels;

namespace RalsaLix.Core.ViewModels
{
    public class PictureViewModel : RalsaLix.Common.ViewModels.BaseViewModel
    {
        public void Init(Nav navigation)
        {
            Caption = navigation.Caption;
            ImagePath = navigation.ImagePath;
        }

        public class Nav
        {
            public string Caption { get; set; }
            public string ImagePath { get; set; }
        }

        public string Caption { get; set; }
        public string ImagePath { get; set; }
    }
}
