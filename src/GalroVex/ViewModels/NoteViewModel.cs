/*
 * Wraps a note for display and, during construction, chooses how the note's attached image is
 * shown: a local file, a remote image URI, or a PDF flag.
 */
using System;
using Autofac;
using GalroVex.Mvvm;
using GalroVex.Services.Interfaces;
using Xamarin.Forms;
using GalroVex.Models.Old;

namespace GalroVex.ViewModels
{
    public class NoteViewModel : ViewModel
	{
		private Note note;
		public Note Note
		{
			get {
				return note;
			}
			set {
				note = value;
				OnPropertyChanged ("Note");
			}
		}

		private ImageSource photo;
		public ImageSource Photo {
			get {
				return photo;
			}
			set {
				photo = value;
				OnPropertyChanged ("Photo");
			} 
		}

        public string PDFUrl {
			get
			{
				return note.Image.Url;
			}
		}

		public bool IsPDF { get; private set; }

		/// <summary>
		/// This is async void and the constructor calls it, so in the local-file branch Photo may
		/// be set only after the constructor has returned. A LocalUrl wins over Url. A PDF sets
		/// IsPDF and leaves Photo null.
		/// </summary>
		async void Init () 
		{	
			if (Note.Image != null)
			{
				if (Note.Image.LocalUrl != null)
				{
					Photo = await ImageExtensions.FromLocal(Note.Image.LocalUrl);
				}
                else if (Note.Image.Url != null && Note.Image.MimeType != "application/pdf")
				{
                    Photo = ImageSource.FromUri(new Uri(Note.Image.Url));
				} 
                else if (Note.Image.Url != null && Note.Image.MimeType == "application/pdf")
				{
					IsPDF = true;
				}
			}
		}

		public NoteViewModel (INavigation nav, Note note) : base (nav)
		{
			Note = note;
			Init ();
		}

		public delegate NoteViewModel Factory(INavigation nav, Note note);
    }
}
