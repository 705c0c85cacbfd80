/*
 * Loads a hotel and one of its notes for editing, then saves or deletes the note through
 * HotelService and closes the screen. Navigation is set by Init or restored from the bundle, and
 * Start then calls LoadData, which reads it, so Navigation must be set before Start runs. The Save
 * and Delete commands are created once and reused, and each calls Close after its service call
 * returns.
 */
using Cirrious.MvvmCross.Plugins.Messenger;
using Cirrious.MvvmCross.ViewModels;
using RalsaLix.Common.ViewModels;
using RalsaLix.Core.Common;
using RalsaLix.Core.Helpers;
using RalsaLix.Core.Models;
using MvvmValidation;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Windows.Input;

namespace RalsaLix.Core.ViewModels
{
    /// <summary>
    /// Editor for a hotel note, addressed by hotel and note id through Nav.
    /// </summary>
    public class EditNoteViewModel : BaseViewModel
    {
        /// <summary>
        /// Init receives the navigation parameters, and Start depends on them because LoadData
        /// reads both ids from Navigation.
        /// </summary>
        public void Init(Nav navigation)
        {
            this.Navigation = navigation;
        }
        public Nav Navigation { get; set; }

        public override void Start()
        {
            Cirrious.CrossCore.Mvx.Trace("EditNoteViewModel: Start");
            base.Start();
            this.LoadData();
        }

        protected override void SaveStateToBundle(IMvxBundle bundle)
        {
            base.SaveStateToBundle(bundle);
            // Nav is written to the bundle so the note can be reloaded when the view model is
            // restored.
            bundle.Write(this.Navigation);
        }
        protected override void ReloadFromBundle(IMvxBundle state)
        {
            base.ReloadFromBundle(state);
            this.Navigation = state.Read<Nav>();
        }

        /// <summary>
        /// The hotel is loaded first because HotelId is taken from the loaded hotel rather than
        /// copied from Navigation.
        /// </summary>
        void LoadData()
        {
            this.Hotel = this.HotelService.Get(this.Navigation.HotelId);
            HotelId   = this.Hotel.Id;
            // An unknown or missing note id opens a blank note.
            Note  = this.HotelService.GetNote(this.Navigation.NoteId) ?? new Note();
        }

        private RalsaLix.Core.Models.Hotel _hotel;
        public RalsaLix.Core.Models.Hotel Hotel
        {
            get { return _hotel; }
            set
            {
                _hotel = value;
                RaisePropertyChanged(() => Hotel);
            }
        }
        private Note _note;
        public Note Note
        {
            get { return _note; }
            set
            {
                _note = value;
                RaisePropertyChanged(() => Note);
            }
        }

        /// <summary>
        /// A new array is built on each read, and these three values are the choices offered for
        /// the note's type.
        /// </summary>
        public IEnumerable<string> NoteTypes
        {
            get { return new string[] { "Daily Note", "Delay Time", "Concern" }; }
        }

        private string _errorMessage;
        public string ErrorMessage
        {
            get { return _errorMessage; }
            set
            {
                _errorMessage = value;
                RaisePropertyChanged(() => ErrorMessage);
            }
        }

        private MvxCommand _saveCommand;
        public ICommand SaveCommand
        {
            get
            {
                // The command is created on the first read and the same instance is returned after
                // that, so every binding shares one command.
                _saveCommand = _saveCommand ?? new MvxCommand(DoSave);
                return _saveCommand;
            }
        }

        private void DoSave()
        {
            // A null HotelId marks a new note; only then are the hotel and creation time set, so
            // edits keep their original creation time.
            if (Note.HotelId == null)
            {
                Note.HotelId = Hotel.Id;
                Note.CreatedDateTimeUtc = DateTime.UtcNow;
            }
            Note.Type = Note.Type ?? "Note";
            // Unlike the creation time, the modified time and Who are overwritten on every save,
            // so they record the latest save and who made it.
            Note.ModifiedDateTimeUtc = DateTime.UtcNow;
            Note.Who = AppSettings.Instance.Name;

            HotelService.SaveNote(Note);
            Close();
        }

        private MvxCommand _deleteCommand;
        public ICommand DeleteCommand
        {
            get
            {
                _deleteCommand = _deleteCommand ?? new MvxCommand(DoDelete);
                return _deleteCommand;
            }
        }
        /// <summary>
        /// Deletes whatever Note currently holds, and Close runs only after DeleteNote returns.
        /// </summary>
        private void DoDelete()
        {
            HotelService.DeleteNote(Note);
            Close();
        }

        /// <summary>
        /// Navigation parameters: the hotel to load and the id of the note to edit within it.
        /// </summary>
        public class Nav
        {
            public string HotelId { get; set; }
            public string NoteId { get; set; }
        }
    }
}
