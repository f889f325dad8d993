/*
 * Builds the note-entry page in code: a white editor bound to the view model's Note.Text, then a
 * bar holding a NOTE IT button bound to NoteItCommand. The constructor sets the view model as the
 * binding context before building the controls, so both bindings resolve against it. On Android
 * the controls sit inside a vertical ScrollView. On iOS a spacer goes below the button bar and
 * grows while the editor has focus. When the page appears, focus moves to the editor.
 */
using System;
using GalroVex.ViewModels;
using GalroVex.Core;
using GalroVex.Controls;
using Xamarin.Forms;
using Autofac;
using GalroVex.Cloud;

namespace GalroVex
{
    /// <summary>
    /// The Note It page.
    /// </summary>
	public partial class NoteItPage : ContentPage
	{
        #region Fields

        /// <summary>
        /// Shared by CreateControls, which creates it, and OnAppearing, which focuses it, so it is
        /// set before the page can appear.
        /// </summary>
        private AutoKeyboardEditor editor;

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="GalroVex.NoteItPage"/> class.
        /// </summary>
        /// <param name="vm">VM.</param>
        public NoteItPage (NoteItViewModel vm)
		{
            this.InitializeComponent();

            // Also kept in a private property, though only the binding context is read by the
            // bindings below.
            this.BindingContext = this.ViewModel = vm;

            this.CreateControls();
		}

        #endregion

        #region Properties

        private NoteItViewModel ViewModel
        {
            get;
            set;
        }

        #endregion

        #region Methods
        /// <summary>
        /// Creates the controls.
        /// </summary>
        private void CreateControls ()
        {
            this.editor = new AutoKeyboardEditor
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.White,
                Keyboard = Keyboard.Text
            };

            // Resolved against the binding context, so the editor shows the Note property's Text
            // on the view model.
            this.editor.SetBinding (Editor.TextProperty, new Binding ("Note.Text"));

            // Starts at zero height so it takes no space until the editor gains focus.
            var placeHolder = new BoxView
            {
                HeightRequest = 0
            };

            this.editor.Focused += (Object sender, FocusEventArgs e) => 
            {
                // The height depends on screen height: a screen height of 1136 gives 300, while
                // exactly 960 is not greater and gives 260.
                placeHolder.HeightRequest = Settings.ScreenSize.Height > 960 ? 300 : 260;
            };

            this.editor.Unfocused += (sender, e) => 
            {
                // Losing focus collapses the spacer back to zero so the layout returns to its
                // normal size.
                placeHolder.HeightRequest = 0;
            };


            var buttonStack = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                BackgroundColor = AppConstants.SecondaryBorderColor,
                HeightRequest = 42,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.End,
                Padding = new Thickness(15, 15, 15, 15)
            };


            var noteItButton = new Button
            {
                Text = "NOTE IT",
                HeightRequest = 42,
                WidthRequest = 150,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                FontSize = Device.GetNamedSize (Device.OS == TargetPlatform.Android ? NamedSize.Large : NamedSize.Medium, typeof(Button)),
                FontAttributes = FontAttributes.Bold,
                BorderRadius = 3,
                TextColor = AppConstants.HeaderColor,
                BackgroundColor = AppConstants.HighlightColor
            };


            // The button runs whatever command the view model exposes as NoteItCommand.
            noteItButton.SetBinding (Button.CommandProperty, new Binding ("NoteItCommand"));

            buttonStack.Children.Add (noteItButton);

            var contentStack = new StackLayout
            {
                Spacing = 0,
                VerticalOptions = LayoutOptions.Fill
            };

            contentStack.Children.Add (this.editor);
            contentStack.Children.Add (buttonStack);

            // The Android branch never adds the spacer, so the focus handlers change the height of
            // a view that is not in the layout.
            if (Device.OS == TargetPlatform.Android)
            {
                var scrollView = new ScrollView
                {
                    Orientation = ScrollOrientation.Vertical
                };

                scrollView.Content = contentStack;

                this.Content = scrollView;
                return;
            }
            else if (Device.OS == TargetPlatform.iOS)
            {
                // Added after the button bar, so the extra space grows beneath the button rather
                // than between the editor and the button.
                contentStack.Children.Add (placeHolder);
                this.Content = contentStack;
			} 
        }

        #endregion

        #region Events

        /// <summary>
        /// Called when the page appears.
        /// </summary>
        protected override void OnAppearing ()
        {
            // The base call runs first, then focus moves to the editor, which the constructor has
            // already created.
            base.OnAppearing ();

            //Make sure the page load focuses on the editor view.
            this.editor.Focus ();
        }
        #endregion
    }
}
