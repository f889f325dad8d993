/*
 * Shows a note's image and lets the user delete it, splitting deletion into a request message and
 * a separate delete call.
 */
using System;
using Xamarin.Forms;
using Autofac;
using GalroVex.Mvvm;
using GalroVex.Services.Interfaces;
using Xamarin;
using System.Threading.Tasks;
using GalroVex.Models.Old;

namespace GalroVex.ViewModels
{	
	public class PhotoViewModel : ViewModel
	{
		public PhotoViewModel(INavigation nav, INoteService noteService, Note note) : base(nav)
		{
			// The handler is subscribed before Note is assigned below, so that first assignment
			// raises the event and loads Image from the note's image details.
			this.PropertyChanged += async (sender, e) => {			
				if (e.PropertyName == "Note") {
					Image = await note.Image.FromImageDetails();					
				}
			};

			NoteService = noteService;
			Note = note;
        }
        INoteService NoteService { get; set; }

		Note note;
		public Note Note
		{
			get { return note; }
			set
			{
				note = value;
				OnPropertyChanged("Note");
			}
		}

		ImageSource image;
		public ImageSource Image
		{
			get { return image; }
			set
			{
				image = value;
				OnPropertyChanged("Image");
			}
		}

		Command requestDeleteCommand;
		public Command RequestDeleteCommand
		{
			get { return requestDeleteCommand ?? (requestDeleteCommand = new Command(RequestDelete)); }
			set
			{
				if (requestDeleteCommand == value)
				{
					return;
				}
				requestDeleteCommand = value;
				OnPropertyChanged("RequestDeleteCommand");
			}
		}
		/// <summary>
		/// Only broadcasts the current Image under "RequestDeletePhoto". Nothing is deleted until
		/// DeletePhoto is called.
		/// </summary>
		void RequestDelete()
		{
			MessagingCenter.Send<PhotoViewModel, ImageSource>(this, "RequestDeletePhoto", Image);
        }

        /// <summary>
        /// The source argument is not used. The whole Note is deleted through the service, and then
        /// the page is popped.
        /// </summary>
        public async Task DeletePhoto(ImageSource source)
		{		
			await NoteService.DeleteNote(Note);
			await Navigation.PopAsync();
		}

        public new delegate PhotoViewModel Factory(Note note);
	}
}
