/*
 * A StackLayout control that shows a bound collection of images as a grid of rows inside a
 * vertical scroll view, optionally followed by a bar with an add button. Bindable properties
 * supply the column count, the photos and the tap and long-tap commands, while the plain ViewModel
 * property supplies the capture command. UpdatePhotos rebuilds every child from scratch, and it
 * does nothing until ViewModel, Photos and a positive Width are all set.
 */
using System.Collections.ObjectModel;
using System.Windows.Input;

using Xamarin.Forms;

using GalroVex.ViewModels;

namespace GalroVex.Controls
{
	public class PhotosView : StackLayout
	{
		/// <summary>
		/// Defaults to 3 columns, and each image is asked to be Width / TotalColumns wide.
		/// </summary>
		public static readonly BindableProperty TotalColumnsProperty =
			BindableProperty.Create<PhotosView, int>(view => view.TotalColumns, 3);

		public static readonly BindableProperty PhotosProperty =
			BindableProperty.Create<PhotosView, ObservableCollection<ImageSource>>(view => view.Photos, null);

		public static readonly BindableProperty CommandProperty =
			BindableProperty.Create<PhotosView, ICommand>(view => view.Command, null);

		public static readonly BindableProperty LongTapCommandProperty =
			BindableProperty.Create<PhotosView, ICommand>(view => view.LongTapCommand, null);

		public WorkItViewModel ViewModel
		{
			get;
			set;
		}

		public int TotalColumns
		{
			get { return (int)GetValue(TotalColumnsProperty); }
			set { SetValue(TotalColumnsProperty, value); }
		}

		public ObservableCollection<ImageSource> Photos
		{
			get { return (ObservableCollection<ImageSource>)GetValue(PhotosProperty); }
			set { SetValue(PhotosProperty, value); }
		}

		public ICommand Command
		{
			get { return (ICommand)GetValue(CommandProperty); }
			set { SetValue(CommandProperty, value); }
		}

		public ICommand LongTapCommand
		{
			get { return (ICommand)GetValue(LongTapCommandProperty); }
			set { SetValue(LongTapCommandProperty, value); }
		}

		/// <summary>
		/// Set only by the constructor; when true, the add bar is appended below the grid.
		/// </summary>
		bool canAdd;

		public PhotosView(bool edit)
		{
			this.canAdd = edit;
		}

		// Try to reduce the number of times the photos need to be repainted
		int photosDrawn = -1;
		/// <summary>
		/// Starts at -1 so the first Width change triggers a build; after a build it holds a
		/// positive width, so later width changes skip rebuilding.
		/// </summary>
		double oldWidth = -1;

		protected override void OnPropertyChanged(string propertyName)
		{
			base.OnPropertyChanged(propertyName);

			if (propertyName == WidthProperty.PropertyName)
			{
				if (oldWidth <= 0)
				{
					UpdatePhotos();
				}
			}
			else if (propertyName == PhotosProperty.PropertyName)
			{
				UpdatePhotos();
				// Asks the capture command to re-query CanExecute now that the photo collection
				// has been replaced.
				ViewModel.CaptureItCommand.ChangeCanExecute();
			}
		}

		public void UpdatePhotos()
		{
			if (ViewModel != null && Photos != null && Width > 0)
			{
					photosDrawn = Photos.Count;
					oldWidth = Width;

					VerticalOptions = LayoutOptions.FillAndExpand;
					// Removes the previous grid and add bar so a rebuild does not stack
					// duplicates.
					Children.Clear();

					IsClippedToBounds = true;

					StackLayout target = new StackLayout { VerticalOptions = LayoutOptions.FillAndExpand, IsClippedToBounds = true, Padding = new Thickness(0, 5) };

					StackLayout currentLine = null;


					for (int i = 0; i < Photos.Count; i++)
					{
						var img = Photos[i];

						// Add a new line for every new new row
						if (i % TotalColumns == 0)
						{
							// Starts a row at every multiple of TotalColumns; with 3 columns, 7
							// photos give rows of 3, 3 and 1.
							currentLine = new StackLayout { Spacing = Spacing, Orientation = StackOrientation.Horizontal };
							target.Children.Add(currentLine);
						}

						// The image source itself is the parameter for tap and long-tap, so
						// handlers know which photo was touched.
						currentLine.Children.Add(new EnhancedImage
						{
							Source = img,
							WidthRequest = Width / TotalColumns,
							Command = Command,
							CommandParameter = img,
							LongTapCommand = LongTapCommand,
							LongTapCommandParameter = img,
							GestureRecognizers = { new TapGestureRecognizer { Command = Command, CommandParameter = img } }
						});
					}

					// Wrapping the rows in a scroll view lets rows beyond the visible height be
					// scrolled to.
					ScrollView view = new ScrollView { Content = target, Orientation = ScrollOrientation.Vertical };
					Children.Add(view);

				if (canAdd)
				{
					// Reuses target for a 50-high bar whose 44x44 button runs the view model's
					// capture command.
					target = new StackLayout
					{
						HorizontalOptions = LayoutOptions.FillAndExpand,
						VerticalOptions = LayoutOptions.EndAndExpand,
						HeightRequest = 50,
						Spacing = 0,
						Children = {
						new StackLayout
						{
							Orientation = StackOrientation.Horizontal,
							Padding = new Thickness (10, 0, 10, 0),
							Children = {
								new ImageButton()
								{
									WidthRequest = 44,
									ImageHeightRequest = 44,
									ImageWidthRequest = 44,
									HorizontalOptions = LayoutOptions.EndAndExpand,
									VerticalOptions = LayoutOptions.Center,
									Source = ImageSource.FromFile ("icon_add"),
									Command = ViewModel.CaptureItCommand
								}
							}
						}
					}
					};

			// Added after the scroll view, so the bar sits below the grid.
			Children.Add(target);
				}
			}
		}
	}
}
