/*
 * Places an ImageButton's image and text inside the parent size it is given. CalcDimensions is the
 * entry point: it scales the raw image size to the button's width and height requests, then
 * GetDimensions shrinks each item to fit its container, aligns it and adds its offset. The
 * container sizes come from GetContainerSize, which splits the space by Divider and Orientation.
 * Finally the second item in Arrangement order is moved past the first item's container. The
 * methods keep no state and read only the button's properties and their arguments.
 */
using System;
using Xamarin.Forms;
using System.Drawing;

namespace GalroVex.Controls
{
	public static class ImageButtonShared
	{

		public enum ContainerType	{
			Text,
			Image
		}

		/// <summary>
		/// With one side requested the other is scaled by the same ratio, e.g. raw 20x10 with width
		/// request 40 gives ratio 2 and 40x20; with both requested the aspect ratio is not kept.
		/// </summary>
		public static SizeF GetDesiredImageSize(SizeF rawImageSize, ImageButton imageButton)
		{
			var requestedWidth = (float)imageButton.ImageWidthRequest;
			var requestedHeight = (float)imageButton.ImageHeightRequest;

			// No Image size request
			if (requestedWidth == 0 && requestedHeight == 0)
				return rawImageSize;

			// Width and height request
			if (requestedWidth != 0 && requestedHeight != 0)
				return new SizeF(requestedWidth, requestedHeight);

			// Width or height request only
			if (requestedWidth != 0){
				var widthRatio = requestedWidth / rawImageSize.Width;
				return new SizeF (rawImageSize.Width * widthRatio, rawImageSize.Height * widthRatio);
			}else{
				var heightRatio = requestedHeight / rawImageSize.Height;
				return new SizeF (rawImageSize.Width * heightRatio, rawImageSize.Height * heightRatio);
			}            
		}

        

		/// <summary>
		/// A button with no text gives the whole size to the image, and one with no Source gives it
		/// to the text; the other container is then empty.
		/// </summary>
		public static SizeF GetContainerSize(ContainerType type, SizeF maxSize, ImageButton imageButton)
		{
			// Special cases
			if (String.IsNullOrEmpty (imageButton.Text))
				return type == ContainerType.Image ? maxSize : SizeF.Empty;

			if (imageButton.Source == null)
				return type == ContainerType.Text ? maxSize : SizeF.Empty;

			// Lets first figure out the overall space between text and image
			var spaceAvailable = maxSize.Width;
			// Only the length along the stacking direction is split; the cross length stays as
			// maxSize gives it.
			if (imageButton.Orientation == StackOrientation.Vertical)
				spaceAvailable = maxSize.Height;

			float textSpace = 0;
			float imageSpace = 0;

			// Divider 0.25 of 200 gives text 50 and image 150; Divider 30 gives text 30 and image
			// 170, and exactly 1 takes this second branch as an absolute 1.
			if (imageButton.Divider > 0 && imageButton.Divider < 1) {
				// Float value [0-1]
				// calculate absolute divider
				textSpace = (float)(spaceAvailable * imageButton.Divider);
				imageSpace = (float)(spaceAvailable * (1 - imageButton.Divider));
			} else if (imageButton.Divider > 0) {

				// A Divider of 0 falls through to the else branch: text gets the whole space and
				// the image gets 0.
				textSpace = (float)imageButton.Divider;
				imageSpace = (float)(spaceAvailable - imageButton.Divider);
			
			} else {
				// Negative divider
				textSpace = (float)(spaceAvailable - Math.Abs (imageButton.Divider));
				imageSpace = (float)Math.Abs (imageButton.Divider);

			}
			// With ImageToText the text container takes imageSpace and the image container takes
			// textSpace; with TextToImage each container takes its own share.
			var sizeAvailable = textSpace;

			// Calc the one for this container..
			if (imageButton.Arrangement == ImageButton.ArrangementType.ImageToText &&
				type == ContainerType.Text)
				sizeAvailable = imageSpace;
			else if (imageButton.Arrangement == ImageButton.ArrangementType.TextToImage &&
					type == ContainerType.Image)
				sizeAvailable = imageSpace;


			if (imageButton.Orientation == StackOrientation.Vertical)
				return new SizeF (maxSize.Width, sizeAvailable);
			else
				return new SizeF (sizeAvailable, maxSize.Height);

		}


		/// <summary>
		/// Scales the desired size down to fit its container and keeps its aspect ratio, and never
		/// enlarges it. For example, container 100x20 and desired 50x40 give scale 0.5 and 25x20.
		/// </summary>
		public static SizeF GetActualSize(ContainerType type, SizeF desiredSize, SizeF maxSize, ImageButton imageButton)
		{
			var containerSize = ImageButtonShared.GetContainerSize(type, maxSize, imageButton);

			float scale = 1f;

			var maxWidth = containerSize.Width < desiredSize.Width ? containerSize.Width : desiredSize.Width;
			if (maxWidth < desiredSize.Width)
				scale = maxWidth / desiredSize.Width;

			var maxHeight = containerSize.Height < desiredSize.Height ? containerSize.Height : desiredSize.Height;
			if (maxHeight < desiredSize.Height)
			{
				// The smaller of the width and height scales wins, so that both sides fit.
				var newScale = maxHeight / desiredSize.Height;
				if (newScale < scale)
					scale = newScale;

			}
			return new SizeF(desiredSize.Width * scale, desiredSize.Height * scale);
		}

		/// <summary>
		/// Returns the item's rectangle relative to its own container; CalcDimensions then moves
		/// the second item into place.
		/// </summary>
		public static RectangleF GetDimensions(ContainerType	type, ImageButton imageButton, SizeF desiredSize, SizeF parentContainerSize) 
		{
			var horizontalPosition = type == ContainerType.Image ? imageButton.ImageHorizontalOptions : imageButton.TextHorizontalOptions;
			var verticalPosition = type == ContainerType.Image ? imageButton.ImageVerticalOptions : imageButton.TextVerticalOptions;
            var offset = type == ContainerType.Image ? imageButton.ImageOffset : imageButton.TextOffset;
			var actualSize = ImageButtonShared.GetActualSize(type, desiredSize, parentContainerSize, imageButton);

			var containerSize = ImageButtonShared.GetContainerSize(type, parentContainerSize, imageButton);

			var pos = PointF.Empty;

			// Start leaves 0. Center of a 25-wide item in a 100-wide container gives X 37.5; End
			// gives 75.
			if (horizontalPosition == ImageButton.Position.Center)
				pos.X = (containerSize.Width - actualSize.Width) / 2;
			else if (horizontalPosition == ImageButton.Position.End)
				pos.X = containerSize.Width - actualSize.Width;

			if (verticalPosition == ImageButton.Position.Center)
				pos.Y = containerSize.Height / 2f - actualSize.Height / 2f;
			else if (verticalPosition == ImageButton.Position.End)
				pos.Y = containerSize.Height - actualSize.Height;

            // The offset is added after alignment, so it can push the item outside its container.
            pos.X += (float)offset.X;
            pos.Y += (float)offset.Y;

			return new RectangleF(pos, actualSize);
		}

		/// <summary>
		/// The image and text rectangles come back in parent coordinates. The one first in
		/// Arrangement order stays at its container's origin, and the other is shifted past the
		/// first's container.
		/// </summary>
		public static void CalcDimensions(out RectangleF textDimensions, out RectangleF imageDimensions, ImageButton imageButton, SizeF desiredImageSize, SizeF desiredTextSize, SizeF parentSize)
		{			
			imageDimensions = ImageButtonShared.GetDimensions(ContainerType.Image, imageButton, 
				ImageButtonShared.GetDesiredImageSize(desiredImageSize, imageButton), parentSize);

			textDimensions = ImageButtonShared.GetDimensions(ContainerType.Text, imageButton, desiredTextSize, parentSize);


			// Hack for child items that are not visible
			if (imageButton.Source == null){
				imageDimensions.X = 0;
				imageDimensions.Y = 0;
			}
			if (String.IsNullOrEmpty(imageButton.Text))
			{
				textDimensions.X = 0;
				textDimensions.Y = 0;
			}


			var first = imageDimensions;
			var last = textDimensions;

			if(	imageButton.Arrangement == ImageButton.ArrangementType.TextToImage)
			{
				first = textDimensions;
				last = imageDimensions;
			}

			// Picks the container type of whichever item comes first, because its container length
			// is the shift for the second item.
			var type = (imageButton.Arrangement == ImageButton.ArrangementType.ImageToText) ? ContainerType.Image : ContainerType.Text;
			var firstContainerSize = ImageButtonShared.GetContainerSize(type, parentSize, imageButton);

			if (imageButton.Orientation == StackOrientation.Horizontal)
			{
				// For example, with ImageToText and a 150-wide image container, the text X grows
				// by 150.
				last = new RectangleF(last.X + firstContainerSize.Width, last.Y, last.Width, last.Height);
			}
			else
			{
				last = new RectangleF(last.X, last.Y + firstContainerSize.Height, last.Width, last.Height);
			}

			// And assign back to original order
			if(	imageButton.Arrangement == ImageButton.ArrangementType.TextToImage)
			{
				textDimensions = first;
				imageDimensions = last;
			}
			else
			{
				imageDimensions = first;
				textDimensions = last;
			}
		}

	}
}
