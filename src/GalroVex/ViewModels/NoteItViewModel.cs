/*
 * Backs the note editing page. The page binds to Note and to the save and delete commands. Each
 * command writes the note through the note service, pops the page and broadcasts on
 * MessagingCenter so that subscribers can refresh. IsBid selects the bid variant of every service
 * call, so it has to be set before a command runs.
 */
using System;
using System.Windows.Input;

using Xamarin.Forms;

using GalroVex.Mvvm;
using GalroVex.Services;
using GalroVex.Services.Interfaces;
using GalroVex.Models;
using GalroVex.Models.Old;

namespace GalroVex.ViewModels
{
    public class NoteItViewModel : ViewModel
    {
        /// <summary>
        /// The delegate takes only the navigation and the note, so a caller can create the view
        /// model without supplying the services.
        /// </summary>
        public delegate NoteItViewModel Factory(INavigation nav, Note note);

        private Note note;

        private ICommand noteItCommand;
        private ICommand deleteNoteCommand;

        public NoteItViewModel(
            INavigation nav,
            INoteService noteService,
            IJobService jobService,
            ITaskService taskService,
            Note note
            ) : base(nav)
        {
            NoteService = noteService;
            JobService = jobService;
            TaskService = taskService;
            Note = note;
        }

        INoteService NoteService { get; set; }
        IJobService JobService { get; set; }
        ITaskService TaskService { get; set; }

        public bool IsEditing { get; set; }
        public bool IsBid { get; set; }

        public Note Note
        {
            get
            {
                return note;
            }
            set
            {
                note = value;
                OnPropertyChanged("Note");
            }
        }

        public ICommand NoteItCommand
        {
            get
            {
                // The command is created on first read, and later reads return that same instance
                // unless the setter replaces it.
                return noteItCommand ?? (noteItCommand = new Command(NoteIt));
            }
            set
            {
                // Assigning the instance already held raises no PropertyChanged notification.
                if (noteItCommand == value)
                    return;
                noteItCommand = value;
                OnPropertyChanged("NoteItCommand");
            }
        }

        public ICommand DeleteNoteCommand
        {
            get
            {
                return deleteNoteCommand ?? (deleteNoteCommand = new Command(DeleteNote));
            }
            set
            {
                if (deleteNoteCommand == value)
                    return;
                deleteNoteCommand = value;
                OnPropertyChanged("DeleteNoteCommand");
            }
        }

        /// <summary>
        /// Deletes through the bid or plain service call. It then pops the page and sends
        /// UpdateNotes with no payload, so subscribers are notified after the page has gone.
        /// </summary>
        async void DeleteNote()
        {
            if (IsBid)
            {
                await NoteService.DeleteBidNote(Note);
            }
            else
            {
                await NoteService.DeleteNote(Note);
            }

            await Navigation.PopAsync();
            MessagingCenter.Send(this, "UpdateNotes");
        }

        /// <summary>
        /// Chooses one of four service calls from Note.IsNew and IsBid. New notes send NoteCreated
        /// carrying the note; existing notes send UpdateNotes with no payload.
        /// </summary>
        async void NoteIt()
        {
            if (Note.IsNew)
            {
                if (IsBid)
                {
                    await NoteService.AddBidNote(Note);
                }
                else
                {
                    await NoteService.AddNote(Note);
                }
                // Saved, the note is no longer new: editing it later updates it.
                Note.IsNew = false;

                // Subscribers to NoteCreated receive the note after the page has popped and after
                // IsNew has been cleared.
                await Navigation.PopAsync();
                MessagingCenter.Send(this, "NoteCreated", Note);
            }
            else
            {
                if (IsBid)
                {
                    await NoteService.UpdateBidNote(Note);
                }
                else
                {
                    await NoteService.UpdateNote(Note);
                }

                await Navigation.PopAsync();
                MessagingCenter.Send(this, "UpdateNotes");
            }
        }
    }
}
