/*
 * Contract for resizing a bitmap, with an optional target width and height.
 */
namespace GalroVex.Services.Interfaces
{
    using Splat;

    public interface IImageService
    {
		IBitmap Resize(string fileName, IBitmap bitmap, float? width, float? height);
    }
}
