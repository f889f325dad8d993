/*
 * Shows a signature image and, when built for editing, a strip with an add button bound to the
 * view model's SignItCommand. The constructor fixes the two grid rows from the edit flag, but the
 * content itself is built only by UpdateSignature. UpdateSignature needs ViewModel set and a
 * positive Width, so it is retried when Width first becomes known and each time Signature is
 * assigned. Each rebuild clears the grid's children and adds fresh ones, so no earlier image or
 * button survives it.
 */
namespace GalroVex.Controls
{
    using System;
    using System.Windows.Input;
    using Xamarin.Forms;
    using Xamarin.Forms.Maps;
    using GalroVex.Services.Interfaces;
    using GalroVex.Services;
    using GalroVex.ViewModels;
    using GalroVex.Models.Old;
    using System.Dynamic;
    using Splat;

    public class SignatureView : Grid
    {
        public static readonly BindableProperty LongTapCommandProperty = BindableProperty.Create<SignatureView, ICommand>(view => view.LongTapCommand, default(ICommand));
        public static readonly BindableProperty SignatureProperty = BindableProperty.Create<SignatureView, ImageSource>(view => view.Signature, null);
        
        private bool canSign;
        private Image signatureImage;
        /// <summary>
        /// Stays -1 until UpdateSignature has built with a positive width. OnPropertyChanged uses
        /// it so that width changes trigger a build only until the first one succeeds. For example,
        /// width 0 → 320 → 400 builds at 320, which stores 320, and ignores 400.
        /// </summary>
        private double oldWidth = -1;

        public SignatureView(bool edit)
        {
            // Decides both the row heights below and whether the button strip is visible.
            this.canSign = edit;

            this.VerticalOptions = LayoutOptions.FillAndExpand;
            if (canSign)
            {
                // Editable: the image row takes all remaining height and the button row is a fixed
                // 50, matching the strip's HeightRequest.
                RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
                RowDefinitions.Add(new RowDefinition { Height = new GridLength(50) });
            }
            else
            {
                // Read-only: the image row sizes to its content and the button row collapses to
                // zero height.
                RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
                RowDefinitions.Add(new RowDefinition { Height = new GridLength(0) });
            }

            this.BackgroundColor = AppConstants.HeaderColor;
            
            // ViewModel can only be assigned after the constructor returns, so it is still null
            // here and this call builds nothing; the first real build waits for a width or
            // signature change.
            UpdateSignature();
        }

        public WorkItViewModel ViewModel { get; set; }

        public ICommand LongTapCommand
        {
            get { return (ICommand)GetValue(LongTapCommandProperty); }
            set { SetValue(LongTapCommandProperty, value); }
        }

        #region Signature

        /// <summary>
        /// Gets or sets the signature image.
        /// </summary>
        public ImageSource Signature
        {
            get { return (ImageSource)GetValue(SignatureProperty); }
            set { SetValue(SignatureProperty, value); }
        }

        /// <summary>
        /// Empty: this view listens to no messages, so subscribing and unsubscribing do nothing.
        /// </summary>
        public void SubscribeToMessages()
        {}

        public void UnsubscribeToMessages()
        { }
         
        protected override void OnPropertyChanged(string propertyName)
        {
            base.OnPropertyChanged(propertyName);

            if (propertyName == WidthProperty.PropertyName)
            {
                // Rebuilds on a width change only while no build has yet succeeded (oldWidth still
                // -1).
                if (oldWidth <= 0)
                {
                    UpdateSignature();
                }
            } 
            else if (propertyName == SignatureProperty.PropertyName)
            {
                // The image gets Signature's value at build time rather than a binding, so a new
                // signature needs a full rebuild to appear.
                UpdateSignature();
            }
        }
        #endregion Signature

        #region Update UI
        // <summary>
        // Updates the signature UI.
        // </summary>
        public void UpdateSignature()
        {
            if (ViewModel != null && Width > 0)
            {
                // Recorded before building, so later width changes stop triggering rebuilds even
                // if the build below throws.
                oldWidth = Width;

                try
                {
                    // Drops the previous image and button so repeated calls don't stack children
                    // in the same cells.
                    Children.Clear();
                    // Image goes in row 0; in read-only mode that row takes the image's own
                    // height.
                    Children.Add(new StackLayout
                    {
                        Orientation = StackOrientation.Vertical,
                        VerticalOptions = LayoutOptions.FillAndExpand,
                        Children = {
                            (signatureImage = new Image { 
                                Source = Signature, 
                                VerticalOptions = LayoutOptions.FillAndExpand,
                                HorizontalOptions = LayoutOptions.FillAndExpand, 
                                BackgroundColor = AppConstants.HeaderColor
                            })
                        }
                    }, 0, 0);

                    //Signature button
                    Children.Add(new StackLayout
                    { 
                        IsVisible = canSign, 
                        HorizontalOptions = LayoutOptions.FillAndExpand, 
                        VerticalOptions = LayoutOptions.EndAndExpand, 
                        HeightRequest = 50,
                        Spacing = 0, 
                        Children =
                        {
                            new StackLayout
                            {
                                // The horizontal stack with 10-unit side padding lets EndAndExpand
                                // push the button to the right edge.
                                Orientation = StackOrientation.Horizontal,
                                Padding = new Thickness(10, 0, 10, 0),
                                Children =
                                {
                                    new ImageButton
                            		{
		                                // SignItCommand is read from ViewModel when the view is
		                                // built, so a different command only takes effect after
		                                // the next rebuild.
		                                WidthRequest = 44, ImageHeightRequest = 44, ImageWidthRequest = 44,
		                                HorizontalOptions = LayoutOptions.EndAndExpand, VerticalOptions = LayoutOptions.Center,
		                                Source = ImageSource.FromFile("icon_add"),
                                		Command = ViewModel.SignItCommand
                            		}
                                }
                            }
                        }
                    }, 0, 1);
                }
                catch (System.Exception e)
                {
                }
            }
        }
        #endregion Update UI
    }
}
