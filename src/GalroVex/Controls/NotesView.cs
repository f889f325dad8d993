/*
 * Shows a collection of note view models as a scrollable list of timestamped rows. Every child is
 * rebuilt when Notes or Width changes, or when an "UpdateNotes" message arrives after
 * SubscribeToMessages has run. A rebuild clears the layout and adds a clipped scroll view of rows.
 * If the view was built in edit mode, it also adds a bar with a button bound to
 * ViewModel.NoteItCommand. PDF notes show fixed text and open their URL when tapped.
 */
using System;
using GalroVex.Models.Old;
using Xamarin.Forms;
using System.Collections.ObjectModel;

using GalroVex.ViewModels;
using GalroVex.Core;
using System.Windows.Input;
using GalroVex.Interface;

namespace GalroVex.Controls
{
	public class NotesView: StackLayout
	{
		public static readonly BindableProperty NotesProperty = BindableProperty.Create<NotesView, ObservableCollection<NoteViewModel>>(view => view.Notes, null, BindingMode.OneWay);
		public static readonly BindableProperty LongTapCommandProperty = BindableProperty.Create<NotesView, ICommand>(view => view.LongTapCommand,  default(ICommand), BindingMode.OneWay);

		/// <summary>
		/// edit decides whether each rebuild adds the add-note bar. Nothing shown changes it
		/// afterwards.
		/// </summary>
		public NotesView(bool edit)
		{
			this.canAdd = edit;
		}

		/// <summary>
		/// In edit mode this has to be set before a rebuild, because the add button reads
		/// ViewModel.NoteItCommand.
		/// </summary>
		public WorkItViewModel ViewModel { get; set; }

		public ObservableCollection<NoteViewModel> Notes
		{
			get { return (ObservableCollection<NoteViewModel>)GetValue (NotesProperty); }
			set { SetValue (NotesProperty, value); }
		}
		public ICommand LongTapCommand
		{
			get { return (ICommand)GetValue(LongTapCommandProperty); }
			set { SetValue(LongTapCommandProperty, value); }
		}
		protected override void OnPropertyChanged(string propertyName = null)
		{
			base.OnPropertyChanged (propertyName);

			// Width starts at -1 before layout, and UpdateNotes checks for that and skips the
			// rebuild. Once the real width arrives, this handler triggers the first build.
			if (propertyName == WidthProperty.PropertyName)
				UpdateNotes();
			else if (propertyName == NotesProperty.PropertyName)
				UpdateNotes ();
		}

		public void SubscribeToMessages()
		{
			// This view is the subscription key, so UnsubscribeToMessages with the same view and
			// message name removes exactly this handler.
			MessagingCenter.Subscribe<NoteItViewModel> (this, "UpdateNotes", (NoteItViewModel sender) => {
				UpdateNotes ();
			});
		}

		public void UnsubscribeToMessages()
		{
			MessagingCenter.Unsubscribe<NoteItViewModel> (this, "UpdateNotes");
		}
			
		protected bool canAdd;
		bool isUpdating;

		public void UpdateNotes()
		{
			
			// If a rebuild causes a Width or Notes change on this view, the handler would call
			// back in. The flag turns that nested call into a no-op.
			if (isUpdating)
				return;

			// Nothing is built until Notes is set and the view has a width. An empty collection
			// still builds the scroll area and the action bar.
			if (Notes == null || Width < 0)
				return;

			isUpdating = true;
			VerticalOptions = LayoutOptions.FillAndExpand;

			Padding = new Thickness (10, 10, 0, 10); 
			Children.Clear ();

			var listStack = new StackLayout {
				Orientation = StackOrientation.Vertical,
				VerticalOptions = LayoutOptions.Start
			};

			foreach (var note in Notes) {

				var text = note.IsPDF ? "PDF File" : note.Note.Text;

				// Every label shares the view's LongTapCommand, and each one passes its own note
				// model as the parameter.
				var noteLabel = new EnhancedLabel {
					YAlign = TextAlignment.Center,
					VerticalOptions = LayoutOptions.Center,
					HorizontalOptions = LayoutOptions.StartAndExpand,
					Text = text,
					TextColor = AppConstants.MainColor,
					LongTapCommand = LongTapCommand,
					LongTapCommandParameter = note.Note,
					FontSize = 16
				};

				var stackLayout = new StackLayout{
					Padding = new Thickness(10, 0, 0, 0),
					Orientation = StackOrientation.Vertical,
					VerticalOptions = LayoutOptions.StartAndExpand,
					Spacing = 5
				};

				// The timestamp is read through Value and shown in local time, so every note is
				// expected to have one.
				stackLayout.Children.Add (new Label { 
					TextColor = AppConstants.SecondaryBorderColor, 
					Text = note.Note.TimeStamp.Value.ToLocalTime().ToString(),
					FontSize = 10
				});
				stackLayout.Children.Add ( noteLabel );

				if (note.IsPDF) {
					//This is a PDF add to info and disable label

					var gestureRecognizer = new TapGestureRecognizer(((s,e) => PDFClicked(note.PDFUrl)));
					stackLayout.GestureRecognizers.Add(gestureRecognizer);
					//Disable this to allow the gesture on the rowstack to work
					noteLabel.IsEnabled = false;
				}

				listStack.Children.Add (stackLayout);
				// A divider one unit high follows each row.
				listStack.Children.Add(new BoxView{ Color = AppConstants.SelectionColor, HeightRequest = 1});
			}

			var scrollList = new ScrollView {
				Orientation = ScrollOrientation.Vertical,
				VerticalOptions = LayoutOptions.FillAndExpand,
				Content = listStack,
				IsClippedToBounds = true
			};	

			// Both the scroll view and its wrapper clip to their bounds, so rows stay inside the
			// wrapper's area.
			var clipLayout = new StackLayout{
				IsClippedToBounds = true,
				Children = { scrollList }
			};


		   Children.Add (clipLayout);

			if (canAdd) {
				//Container Action bar at the bottom
				var actionBarStack = new StackLayout {
					VerticalOptions = LayoutOptions.EndAndExpand,
					HorizontalOptions = LayoutOptions.FillAndExpand,
					HeightRequest = 40,
					Spacing = 0,
							Children = {
									new StackLayout
									{
										Orientation = StackOrientation.Horizontal,
										Padding = new Thickness(10,0,10,0),
										Children = {
											new ImageButton {
												WidthRequest = 44,
												ImageHeightRequest = 44,
												ImageWidthRequest = 44,
												HorizontalOptions = LayoutOptions.EndAndExpand,
												VerticalOptions = LayoutOptions.Center,
												Source = ImageSource.FromFile ("icon_add"),
												Command = ViewModel.NoteItCommand
											}
										}
									}
							
								}
							
				};

				Children.Add (actionBarStack);
			}
			isUpdating = false;
		}

		void PDFClicked(string PDFUrl)
		{
			// On iOS the URL is opened by the system. On other platforms an IFileType service is
			// resolved from IoC on every click and opens the PDF.
			if (Device.OS == TargetPlatform.iOS)
				Device.OpenUri(new Uri(PDFUrl));
			else {
				var fileType = IoC.Resolve<IFileType> ();
		        fileType.OpenPDF (PDFUrl);
			}
		}

			
	}
}
