/*
 * A debug screen that shows the hotel service's photo queue. The queue is read once in the
 * constructor, and assigning PhotoQueue raises a change notification for bound views.
 */
using Acr.MvvmCross.Plugins.UserDialogs;
using Cirrious.MvvmCross.Plugins.Messenger;
using Cirrious.MvvmCross.ViewModels;
using RalsaLix.Common.ViewModels;
using System.Collections.Generic;

namespace RalsaLix.Core.ViewModels
{
    public class DebugRoomPhotosViewModel : BaseViewModel
    {
        // Constructor
        public DebugRoomPhotosViewModel()
        {
            this.PhotoQueue = this.HotelService.GetPhotoQueue();
        }

        private IList<RalsaLix.Core.Models.PhotoQueue> _photoQueue = new List<Models.PhotoQueue>();

        public IList<RalsaLix.Core.Models.PhotoQueue> PhotoQueue
        {
            get { return _photoQueue; }
            set { this._photoQueue = value; RaisePropertyChanged(() => PhotoQueue); }
        }
    }
}
