using Xamarin.Forms;

namespace GalroVex.Controls
{
    /// <summary>
    /// A button that shows an image beside or instead of its text; ImageButtonShared works out
    /// where each goes.
    /// </summary>
    public class ImageButton : Button
    {
        public enum ArrangementType
        {
            ImageToText,
            TextToImage
        }

        public enum Position
        {
            Start,
            Center,
            End
        }

        public static readonly BindableProperty SourceProperty = BindableProperty.Create(nameof(Source), typeof(ImageSource), typeof(ImageButton), null);

        public ImageButton()
        {
            Orientation = StackOrientation.Horizontal;
            ImageHorizontalOptions = ImageVerticalOptions = Position.Center;
            TextHorizontalOptions = TextVerticalOptions = Position.Center;
        }

        public ImageSource Source
        {
            get { return (ImageSource)GetValue(SourceProperty); }
            set { SetValue(SourceProperty, value); }
        }

        public double ImageWidthRequest { get; set; }
        public double ImageHeightRequest { get; set; }
        public Position ImageHorizontalOptions { get; set; }
        public Position ImageVerticalOptions { get; set; }
        public Point ImageOffset { get; set; }
        public Position TextHorizontalOptions { get; set; }
        public Position TextVerticalOptions { get; set; }
        public Point TextOffset { get; set; }
        public StackOrientation Orientation { get; set; }
        public ArrangementType Arrangement { get; set; }

        /// <summary>
        /// How the space is split between text and image: a fraction below 1, an absolute text
        /// size from 1 up, or, when negative, an absolute image size.
        /// </summary>
        public double Divider { get; set; }
    }
}
