// Stand-in for Splat's platform bitmap loader, gone from the served Splat and with no decoder
// here: a loaded bitmap keeps the encoded bytes as they came, and saving writes them back out.
using System;
using System.IO;
using System.Threading.Tasks;

namespace Splat
{
    public class BitmapLoader : IBitmapLoader
    {
        /// <summary>
        /// Reads the whole stream into an EncodedBitmap; the image is not decoded or resized.
        /// </summary>
        public async Task<IBitmap> Load(Stream sourceStream, float? desiredWidth, float? desiredHeight)
        {
            if (sourceStream == null)
                throw new ArgumentNullException(nameof(sourceStream));
            using (var memory = new MemoryStream())
            {
                await sourceStream.CopyToAsync(memory);
                return new EncodedBitmap(memory.ToArray(), desiredWidth ?? 0, desiredHeight ?? 0);
            }
        }
    }

    public class EncodedBitmap : IBitmap
    {
        static readonly byte[] PngSignature = { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A };

        /// <summary>
        /// Holds the bytes; the size is read from the IHDR of a PNG, and is the fallback size given
        /// for anything else.
        /// </summary>
        public EncodedBitmap(byte[] bytes, float fallbackWidth, float fallbackHeight)
        {
            Bytes = bytes ?? throw new ArgumentNullException(nameof(bytes));
            Width = fallbackWidth;
            Height = fallbackHeight;
            if (IsPng(bytes))
            {
                Width = ReadBigEndian(bytes, 16);
                Height = ReadBigEndian(bytes, 20);
            }
        }

        public byte[] Bytes { get; private set; }
        public float Width { get; private set; }
        public float Height { get; private set; }

        /// <summary>
        /// Writes the bytes as loaded: format and quality are ignored, nothing is re-encoded.
        /// </summary>
        public Task Save(CompressedBitmapFormat format, float quality, Stream target)
        {
            if (target == null)
                throw new ArgumentNullException(nameof(target));
            return target.WriteAsync(Bytes, 0, Bytes.Length);
        }

        static bool IsPng(byte[] bytes)
        {
            if (bytes.Length < 24)
                return false;
            for (var i = 0; i < PngSignature.Length; i++)
                if (bytes[i] != PngSignature[i])
                    return false;
            return bytes[12] == 'I' && bytes[13] == 'H' && bytes[14] == 'D' && bytes[15] == 'R';
        }

        static uint ReadBigEndian(byte[] bytes, int offset)
        {
            return (uint)(bytes[offset] << 24 | bytes[offset + 1] << 16 | bytes[offset + 2] << 8 | bytes[offset + 3]);
        }
    }
}
