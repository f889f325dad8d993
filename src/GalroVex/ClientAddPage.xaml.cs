using System.Collections.Generic;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using GalroVex.Core;
using GalroVex.Database;

using GalroVex.Cloud;
using GalroVex.Controls;
using GalroVex.ViewModels;

namespace GalroVex
{
	/// <summary>
	/// Client add page.
	/// </summary>
	public partial class ClientAddPage : ContentPage
	{
		/// <summary>
		/// Set once the first layout pass has hooked up the handlers and filled the picker. Later
		/// width changes only recompute sizes, so handlers and state names are not added a second
		/// time.
		/// </summary>
		private bool controlsCreated;

		/// <summary>
		/// Initializes a new instance of the "ClientAddPage" class.
		/// </summary>
		/// <param name="viewModel">The view model for the work item.</param>
		public ClientAddPage (WorkItViewModel viewModel)
		{
			// The context is assigned before InitializeComponent, so bindings built while the XAML
			// loads already see the view model.
			BindingContext = ViewModel = viewModel;
			InitializeComponent ();
		}

		#region PROPERTIES

		/// <summary>Gets or sets the view model.</summary>
		/// <value>The view model.</value>
		public WorkItViewModel ViewModel { get; set; }

		#endregion // PROPERTIES

		/// <summary>
		/// Occurs when a property binding is updated.
		/// </summary>
		/// <param name="propertyName">Property that changed.</param>
		protected override void OnPropertyChanged (string propertyName = null)
		{
			// The base call runs first so normal property-change handling happens before the
			// layout code below.
			base.OnPropertyChanged (propertyName);

			// Always create controls AFTER the width is set
			if (propertyName == WidthProperty.PropertyName && Width > 0) {
				// event Width property changed
				CreateControls ();
			}
		}

		/// <summary>
		/// Creates the controls.
		/// </summary>
		private void CreateControls( )
		{
			// Set the property title label to a third and the entry field to two thirds of the frame
			clientName.WidthRequest = Width - 40;
			// The label takes a third and the entry two thirds minus 40, so together they fill the
			// row's Width - 40. For a width of 360, the row is 320, the label 120 and the entry
			// 200.
			clientNameLabel.WidthRequest = Width / 3;
			editClientName.WidthRequest = (Width * 2 / 3) - 40;

			clientAddress1.WidthRequest = Width - 40;
			clientAddress1Label.WidthRequest = Width / 3;
			editClientAddress1.WidthRequest = (Width * 2 / 3) - 40;

			clientCity.WidthRequest = Width - 40;
			clientCityLabel.WidthRequest = Width / 3;
			editClientCity.WidthRequest = (Width * 2 / 3) - 40;

			clientState.WidthRequest = Width - 40;
			clientStateLabel.WidthRequest = Width / 3;
			StatePicker.WidthRequest = (Width * 2 / 3) - 40;

			clientZip.WidthRequest = Width - 40;
			clientZipLabel.WidthRequest = Width / 3;
			editClientZip.WidthRequest = (Width * 2 / 3) - 40;

			contactFirstName.WidthRequest = Width - 40;
			contactFirstNameLabel.WidthRequest = Width / 3;
			editContactFirstName.WidthRequest = (Width * 2 / 3) - 40;

			contactLastName.WidthRequest = Width - 40;
			contactLastNameLabel.WidthRequest = Width / 3;
			editContactLastName.WidthRequest = (Width * 2 / 3) - 40;

			contactTitle.WidthRequest = Width - 40;
			contactTitleLabel.WidthRequest = Width / 3;
			editContactTitle.WidthRequest = (Width * 2 / 3) - 40;

			contactPhone.WidthRequest = Width - 40;
			contactPhoneLabel.WidthRequest = Width / 3;
			editContactPhone.WidthRequest = (Width * 2 / 3) - 40;

			contactEMail.WidthRequest = Width - 40;
			contactEMailLabel.WidthRequest = Width / 3;
			editContactEMail.WidthRequest = (Width * 2 / 3) - 40;

			// Hook up the handlers and fill the state list only once
			if (controlsCreated)
			{
				// The sizes above are reapplied on every width change, for example after rotation.
				// Everything below runs only on the first call.
				return;
			}
			controlsCreated = true;

			//
			// Move the page out of the way when the Client Name entry field is focused and
			// restore it when the field loses focus for devices that run iOS
			//
			if( Device.OS == TargetPlatform.iOS )
			{
				// Screens taller than 960 get a 300 spacer and all others get 260. A height of
				// 1136 gives 300, while exactly 960 gives 260. Every entry below repeats this
				// pairing, so a new field needs both handlers to avoid leaving the spacer open.
				editClientName.Focused += (sender, e) => placeHolder.HeightRequest = Settings.ScreenSize.Height > 960 ? 300 : 260;
				editClientName.Unfocused += (sender, e) => placeHolder.HeightRequest = 0;
			}

			//
			// Move the page out of the way when the Client Address1 entry field is focused and
			// restore it when the field loses focus for devices that run iOS
			//
			if( Device.OS == TargetPlatform.iOS )
			{
				editClientAddress1.Focused += (sender, e) => placeHolder.HeightRequest = Settings.ScreenSize.Height > 960 ? 300 : 260;
				editClientAddress1.Unfocused += (sender, e) => placeHolder.HeightRequest = 0;
			}

			//
			// Move the page out of the way when the Client City entry field is focused and
			// restore it when the field loses focus for devices that run iOS
			//
			if( Device.OS == TargetPlatform.iOS )
			{
				editClientCity.Focused += (sender, e) => placeHolder.HeightRequest = Settings.ScreenSize.Height > 960 ? 300 : 260;
				editClientCity.Unfocused += (sender, e) => placeHolder.HeightRequest = 0;
			}

			//
			// Move the page out of the way when the Client Zip entry field is focused and
			// restore it when the field loses focus for devices that run iOS
			//
			if( Device.OS == TargetPlatform.iOS )
			{
				editClientZip.Focused += (sender, e) => placeHolder.HeightRequest = Settings.ScreenSize.Height > 960 ? 300 : 260;
				editClientZip.Unfocused += (sender, e) => placeHolder.HeightRequest = 0;
			}

			//
			// Move the page out of the way when the Contact First Name entry field is focused and
			// restore it when the field loses focus for devices that run iOS
			//
			if( Device.OS == TargetPlatform.iOS )
			{
				editContactFirstName.Focused += (sender, e) => placeHolder.HeightRequest = Settings.ScreenSize.Height > 960 ? 300 : 260;
				editContactFirstName.Unfocused += (sender, e) => placeHolder.HeightRequest = 0;
			}

			//
			// Move the page out of the way when the Contact Last Name entry field is focused and
			// restore it when the field loses focus for devices that run iOS
			//
			if( Device.OS == TargetPlatform.iOS )
			{
				editContactLastName.Focused += (sender, e) => placeHolder.HeightRequest = Settings.ScreenSize.Height > 960 ? 300 : 260;
				editContactLastName.Unfocused += (sender, e) => placeHolder.HeightRequest = 0;
			}

			//
			// Move the page out of the way when the Contact Title entry field is focused and
			// restore it when the field loses focus for devices that run iOS
			//
			if( Device.OS == TargetPlatform.iOS )
			{
				editContactTitle.Focused += (sender, e) => placeHolder.HeightRequest = Settings.ScreenSize.Height > 960 ? 300 : 260;
				editContactTitle.Unfocused += (sender, e) => placeHolder.HeightRequest = 0;
			}

			//
			// Move the page out of the way when the Contact Phone entry field is focused and
			// restore it when the field loses focus for devices that run iOS
			//
			if( Device.OS == TargetPlatform.iOS )
			{
				editContactPhone.Focused += (sender, e) => placeHolder.HeightRequest = Settings.ScreenSize.Height > 960 ? 300 : 260;
				editContactPhone.Unfocused += (sender, e) => placeHolder.HeightRequest = 0;
			}

			//
			// Move the page out of the way when the Contact EMail entry field is focused and
			// restore it when the field loses focus for devices that run iOS
			//
			if( Device.OS == TargetPlatform.iOS )
			{
				editContactEMail.Focused += (sender, e) => placeHolder.HeightRequest = Settings.ScreenSize.Height > 960 ? 300 : 260;
				editContactEMail.Unfocused += (sender, e) => placeHolder.HeightRequest = 0;
			}

			// Get the list of states
			List<string> states = new List<string> () { "Select a State", "Alabama", "Alaska", "Arizona", "Arkansas", "California", "Colorado", "Connecticut",
				"Delaware", "Florida", "Georgia", "Hawaii", "Idaho", "Illinois", "Indiana", "Iowa", "Kansas", "Kentucky", "Louisiana", "Maine","Maryland",
				"Massachusetts", "Michigan", "Minnesota", "Mississippi", "Missouri", "Montana", "Nebraska", "Nevada", "New Hampshire", "New Jersey",
				"New Mexico", "New York", "North Carolina", "North Dakota", "Ohio", "Oklahoma", "Oregon", "Pennsylvania", "Rhode Island", "South Carolina",
				"South Dakota", "Tennessee", "Texas", "Utah", "Vermont", "Virginia", "Washington", "West Virginia", "Wisconsin", "Wyoming" };

			// Picker item i and states[i] must stay aligned. The change handler looks up the
			// chosen name by picker index in this same list.
			foreach (string state in states)
			{
				StatePicker.Items.Add (state);
			}

			// The prompt is selected before the handler is attached, so this assignment does not
			// write to the client's state.
			StatePicker.SelectedIndex = 0;

			StatePicker.SelectedIndexChanged += (sender, args) => {
				var index = StatePicker.SelectedIndex;
				// Both -1 (nothing selected) and 0 (the prompt) clear the state to an empty
				// string, so the prompt text is never stored.
				if(index >= 1)
				{
					ViewModel.NewClient.Location.State = states[index];
				}
				else
				{
					ViewModel.NewClient.Location.State = string.Empty;
				}
			};

			// This makes the add command re-check whether it can run once the picker and its
			// handler exist.
			ViewModel.AddClientCommand.ChangeCanExecute ();
		}
	}
}
