// Stand-in for Acr's signature pad control, which needs a device's touch screen and renderer: the
// host program hands it the strokes the user draws, and its image is drawn from those strokes.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using Xamarin.Forms;

namespace Acr.XamForms.SignaturePad
{
    public enum ImageFormatType
    {
        Png,
        Jpg
    }

    public class SignaturePadView : View
    {
        const int DefaultWidth = 300;
        const int DefaultHeight = 150;
        const double PenRadius = 1.5;

        static readonly uint[] CrcTable = MakeCrcTable();
        readonly List<Point[]> strokes = new List<Point[]>();

        /// <summary>
        /// Raised after each stroke is added.
        /// </summary>
        public event EventHandler StrokeCompleted;

        /// <summary>
        /// The strokes drawn so far, oldest first, each as its points in view coordinates.
        /// </summary>
        public IEnumerable<IEnumerable<Point>> Strokes
        {
            get { lock (strokes) return strokes.ToArray(); }
        }

        public int StrokeCount
        {
            get { lock (strokes) return strokes.Count; }
        }

        public bool IsBlank
        {
            get { return StrokeCount == 0; }
        }

        /// <summary>
        /// Adds a stroke the user drew (called by the host program), then raises StrokeCompleted.
        /// A stroke without points is ignored.
        /// </summary>
        public void AddStroke(IEnumerable<Point> points)
        {
            if (points == null)
                throw new ArgumentNullException(nameof(points));
            var stroke = points.ToArray();
            if (stroke.Length == 0)
                return;
            lock (strokes)
                strokes.Add(stroke);
            StrokeCompleted?.Invoke(this, EventArgs.Empty);
        }

        public void Clear()
        {
            lock (strokes)
                strokes.Clear();
        }

        /// <summary>
        /// Draws the strokes black on white, a few pixels thick, on a bitmap the size of the view
        /// (300x150 while it has no size) and returns it as an 8-bit grayscale PNG, or null when
        /// nothing is drawn. There is no JPEG encoder here: Jpg gets the same PNG bytes.
        /// </summary>
        public Stream GetImage(ImageFormatType format)
        {
            Point[][] drawn;
            lock (strokes)
                drawn = strokes.ToArray();
            if (drawn.Length == 0)
                return null;
            var width = Width > 0 ? (int)Math.Ceiling(Width) : DefaultWidth;
            var height = Height > 0 ? (int)Math.Ceiling(Height) : DefaultHeight;
            var pixels = new byte[width * height];
            Array.Fill(pixels, (byte)255);
            foreach (var stroke in drawn)
            {
                Stamp(pixels, width, height, stroke[0]);
                for (var i = 1; i < stroke.Length; i++)
                    DrawSegment(pixels, width, height, stroke[i - 1], stroke[i]);
            }
            return new MemoryStream(EncodePng(pixels, width, height), false);
        }

        static void DrawSegment(byte[] pixels, int width, int height, Point from, Point to)
        {
            var steps = Math.Max(1, (int)Math.Ceiling(from.Distance(to) * 2));
            for (var i = 1; i <= steps; i++)
            {
                var t = (double)i / steps;
                Stamp(pixels, width, height, new Point(from.X + (to.X - from.X) * t, from.Y + (to.Y - from.Y) * t));
            }
        }

        /// <summary>
        /// Blackens the pixels whose centres are within the pen's radius of the point.
        /// </summary>
        static void Stamp(byte[] pixels, int width, int height, Point at)
        {
            var top = Math.Max(0, (int)Math.Floor(at.Y - PenRadius));
            var bottom = Math.Min(height - 1, (int)Math.Ceiling(at.Y + PenRadius));
            var left = Math.Max(0, (int)Math.Floor(at.X - PenRadius));
            var right = Math.Min(width - 1, (int)Math.Ceiling(at.X + PenRadius));
            for (var y = top; y <= bottom; y++)
                for (var x = left; x <= right; x++)
                {
                    double dx = x + 0.5 - at.X, dy = y + 0.5 - at.Y;
                    if (dx * dx + dy * dy <= PenRadius * PenRadius)
                        pixels[y * width + x] = 0;
                }
        }

        static byte[] EncodePng(byte[] pixels, int width, int height)
        {
            var header = new byte[13];
            WriteBigEndian(header, 0, (uint)width);
            WriteBigEndian(header, 4, (uint)height);
            header[8] = 8;  // bit depth
            header[9] = 0;  // grayscale; compression, filter and interlace stay 0
            byte[] data;
            using (var compressed = new MemoryStream())
            {
                using (var zlib = new ZLibStream(compressed, CompressionLevel.Optimal, true))
                    for (var y = 0; y < height; y++)
                    {
                        zlib.WriteByte(0);  // no filter
                        zlib.Write(pixels, y * width, width);
                    }
                data = compressed.ToArray();
            }
            using (var png = new MemoryStream())
            {
                png.Write(new byte[] { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A }, 0, 8);
                WriteChunk(png, "IHDR", header);
                WriteChunk(png, "IDAT", data);
                WriteChunk(png, "IEND", new byte[0]);
                return png.ToArray();
            }
        }

        static void WriteChunk(Stream png, string type, byte[] data)
        {
            var chunk = new byte[data.Length + 12];
            WriteBigEndian(chunk, 0, (uint)data.Length);
            Encoding.ASCII.GetBytes(type, 0, 4, chunk, 4);
            Buffer.BlockCopy(data, 0, chunk, 8, data.Length);
            WriteBigEndian(chunk, chunk.Length - 4, Crc32(chunk, 4, data.Length + 4));
            png.Write(chunk, 0, chunk.Length);
        }

        static void WriteBigEndian(byte[] buffer, int offset, uint value)
        {
            buffer[offset] = (byte)(value >> 24);
            buffer[offset + 1] = (byte)(value >> 16);
            buffer[offset + 2] = (byte)(value >> 8);
            buffer[offset + 3] = (byte)value;
        }

        static uint Crc32(byte[] buffer, int offset, int count)
        {
            var crc = 0xFFFFFFFFu;
            for (var i = offset; i < offset + count; i++)
                crc = CrcTable[(crc ^ buffer[i]) & 0xFF] ^ (crc >> 8);
            return crc ^ 0xFFFFFFFFu;
        }

        static uint[] MakeCrcTable()
        {
            var table = new uint[256];
            for (uint n = 0; n < 256; n++)
            {
                var c = n;
                for (var k = 0; k < 8; k++)
                    c = (c & 1) != 0 ? 0xEDB88320u ^ (c >> 1) : c >> 1;
                table[n] = c;
            }
            return table;
        }
    }
}
