/*
 * Builds a read-only view of a work item: InitAsync creates task, note, photo and signature views,
 * stacks them in contentView with highlight dividers, and gives each one the page's view model.
 * The notes and photos sections, each with the divider after it, are added only if the view model
 * holds at least one item at that moment. Once InitAsync has subscribed, ViewModelChanged
 * refreshes the task, photo or signature view when the matching property name is raised. The
 * constructor sets ViewModel first, and InitAsync should run once, because each call adds another
 * set of views and another handler.
 */
using System.Threading.Tasks;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using GalroVex.Controls;
using GalroVex.ViewModels;

namespace GalroVex
{
	public partial class GalroVexPage : ContentPage
	{
		private TasksView tasksView;
		private PhotosView photosView;
		private NotesView notesView;
		private SignatureView signatureView;

        /// <summary>
        /// Initializes a new instance of the <see cref="GalroVex.GalroVexPage"/> 
        /// class for the specified work item.
        /// </summary>
        /// <param name="vm">The work item view model.</param>
		public GalroVexPage (WorkItViewModel vm)
		{
			InitializeComponent ();

			BindingContext = ViewModel = vm;
		}

		public WorkItViewModel ViewModel { get; set; }

		public async Task InitAsync()
		{
			tasksView = new TasksView (edit: false) { 
				HorizontalOptions = LayoutOptions.FillAndExpand, 
				IsVisible = true
			};

            BoxView tasksNotesDivider = new BoxView() { 
                HeightRequest = 2, 
                Color = AppConstants.HighlightColor, 
                VerticalOptions = LayoutOptions.End
            };

            notesView = new NotesView (edit: false) {
                Notes = ViewModel.Notes,
                HorizontalOptions = LayoutOptions.FillAndExpand, 
                IsVisible = true
            };

            BoxView notesPhotoDivider = new BoxView() {
                HeightRequest = 2,
                Color = AppConstants.HighlightColor,
                VerticalOptions = LayoutOptions.End
            };


            photosView = new PhotosView(edit:false)
                { 
                    Padding = new Thickness(10,0,10,0), 
                    Command = ViewModel.ViewCommand
                };

            BoxView photoSignatureDivider = new BoxView () {
				HeightRequest = 2, 
				Color = AppConstants.HighlightColor,
				VerticalOptions = LayoutOptions.End	
			};

            signatureView = new SignatureView(edit:false)
            { 
                Signature = ViewModel.Signature,
                HeightRequest = 300
            };
				
			tasksView.ViewModel = ViewModel;
            notesView.ViewModel = ViewModel;
            photosView.ViewModel = ViewModel;
			signatureView.ViewModel = ViewModel;

			contentView.Children.Add (tasksView);
			contentView.Children.Add (tasksNotesDivider);

            // The notes section is decided only here, so notes added after an empty start never
            // appear; ViewModelChanged has no Notes case.
            if (ViewModel.Notes.Count > 0) {
                contentView.Children.Add (notesView);
                contentView.Children.Add (notesPhotoDivider);
            }

            if (ViewModel.Photos.Count > 0) {
                contentView.Children.Add (photosView);
                contentView.Children.Add (photoSignatureDivider);
            }
			contentView.Children.Add (signatureView);


			// The views already exist when this subscribes, so a change event raised from here on
			// finds non-null fields in ViewModelChanged.
			ViewModel.PropertyChanged += ViewModelChanged;

			tasksView.Tasks = ViewModel.Tasks;
            photosView.Photos = ViewModel.Photos;
            notesView.Notes = ViewModel.Notes;
			signatureView.Signature = ViewModel.Signature;

			tasksView.UpdateTasks(null);
            notesView.UpdateNotes();
            photosView.UpdatePhotos();
			signatureView.UpdateSignature ();
		}

		/// <summary>
		/// This compares raw property-name strings, so renaming a view-model property silently
		/// stops that view from refreshing.
		/// </summary>
		private void ViewModelChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			if (e.PropertyName == "Tasks") {
				tasksView.UpdateTasks(null);
            } else if (e.PropertyName == "Photos") {
                photosView.UpdatePhotos();
			} else if (e.PropertyName == "Signature" ) {
				signatureView.UpdateSignature ();
            }
		}
	}
}
