// Stand-in for Splat's bitmap types, gone from the served Splat: the types the code names.
using System.IO;
using System.Threading.Tasks;

namespace Splat
{
    public enum CompressedBitmapFormat
    {
        Png,
        Jpeg
    }

    public interface IBitmap
    {
        float Width { get; }
        float Height { get; }
        Task Save(CompressedBitmapFormat format, float quality, Stream target);
    }

    public interface IBitmapLoader
    {
        Task<IBitmap> Load(Stream sourceStream, float? desiredWidth, float? desiredHeight);
    }
}
