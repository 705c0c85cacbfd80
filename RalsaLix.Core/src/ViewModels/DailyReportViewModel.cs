/*
 * Shows the current hotel and its notes. Start loads the hotel and its notes, subscribes once to
 * note-change messages, then asks the hotel service for a normal sync. Each note-change message,
 * handled on the main thread, reloads both the hotel and its notes. The add and edit commands open
 * the note editor with the hotel id, and the room command opens a room screen for the chosen room.
 */
using Cirrious.CrossCore;
using Cirrious.MvvmCross.ViewModels;
using RalsaLix.Common.ViewModels;
using RalsaLix.Core.Models;
using Cirrious.MvvmCross.Plugins.Messenger;
using RalsaLix.Core.Services;
using RalsaLix.Core.Services.Messages;
using RalsaLix.Core.Helpers;
using System.Collections.Generic;
using System.Windows.Input;

namespace RalsaLix.Core.ViewModels
{
    using Hotel = RalsaLix.Core.Models.Hotel;

    public class DailyReportViewModel : BaseViewModel
    {
        /// <summary>
        /// SubscribeEvents checks this to see whether it has already subscribed, and
        /// UnsubscribeEvents hands it back to the messenger; null means not subscribed.
        /// </summary>
        private MvxSubscriptionToken _token;

        private Hotel _hotel;
        public Hotel Hotel
        {
            get { return _hotel; }
            set
            {
                _hotel = value;
                RaisePropertyChanged(() => Hotel);
            }
        }

        private IList<Note> _notesList;
        public IList<Note> NotesList
        {
            get { return _notesList; }
            set
            {
                _notesList = value;
                RaisePropertyChanged(() => NotesList);
            }
        }

        public override void Start()
        {
            Mvx.Trace("DailyReportViewModel: Start");
            base.Start();

            // LoadData must run before the sync call, because it sets the HotelId that is then
            // passed to Sync.
            LoadData();
            SubscribeEvents();

            HotelService.Sync(HotelId, SyncModes.Normal);
        }

        /// <summary>
        /// Reads the hotel id from app settings, not from navigation values, copies it into
        /// HotelId, then fetches that hotel's notes. Each property setter raises a change
        /// notification for bound views.
        /// </summary>
        private void LoadData()
        {
            Hotel = HotelService.Get(AppSettings.Instance.CurrentHotelId);
            HotelId = Hotel.Id;

            NotesList = HotelService.NotesList(HotelId); 
        }

        public void SubscribeEvents()
        {
            // Without this guard, a second Start would add a second handler, and every message
            // would then reload the data twice.
            if (_token != null)
                return;

            _token = Messenger.SubscribeOnMainThread<NotesChangedMessage>(message =>
            {
                OnNotesChanged(message);
            });
        }

        private void OnNotesChanged(NotesChangedMessage message)
        {
            Mvx.Trace("Hotel: OnNotesChanged");
            LoadData();
        }

        public void UnsubscribeEvents()
        {
            Messenger.Unsubscribe<NotesChangedMessage>(_token);
            // Clearing the token lets a later SubscribeEvents call subscribe again.
            _token = null;
        }


        public ICommand ShowRoomCommand
        {
            get
            {
                // A new command is built on every read. The parameter must be a HotelRoom, and its
                // Id becomes the room screen's navigation id.
                return new MvxCommand<HotelRoom>(item =>
                {
                    ShowViewModel<RoomViewModel>(new RoomViewModel.Nav { Id = item.Id });
                }
                );
            }
        }

        private MvxCommand _addNoteCommand;
        public ICommand AddNoteCommand
        {
            get
            {
                // Created on first read and then reused, so every binding gets the same instance.
                _addNoteCommand = _addNoteCommand ?? new MvxCommand(DoAddNote);
                return _addNoteCommand;
            }
        }

        private MvxCommand<Note> _editNoteCommand;
        public ICommand EditNoteCommand
        {
            get
            {
                _editNoteCommand = _editNoteCommand ?? new MvxCommand<Note>(DoEditNote);
                return _editNoteCommand;
            }
        }

        private void DoAddNote()
        {
            // Passing a null NoteId is what sets this path apart from DoEditNote, which passes the
            // chosen note's id.
            ShowViewModel<EditNoteViewModel>(new EditNoteViewModel.Nav { HotelId = HotelId, NoteId = null });
        }

        private void DoEditNote(Note note)
        {
            ShowViewModel<EditNoteViewModel>(new EditNoteViewModel.Nav { HotelId = HotelId, NoteId = note.Id });
        }
    }
}
