// Stand-in for Android.Graphics (Mono.Android): a bitmap is a pixel buffer kept in memory,
// written to and read from files as a plain PPM image.
using System;
using System.IO;
using System.Text;

namespace Android.Graphics
{
    public class Bitmap
    {
        public int Width { get; }
        public int Height { get; }
        public int[] Pixels { get; private set; }

        public Bitmap(int width, int height)
        {
            Width = width;
            Height = height;
            Pixels = new int[width * height];
        }

        public static Bitmap CreateBitmap(Bitmap src)
        {
            var copy = new Bitmap(src.Width, src.Height);
            Array.Copy(src.Pixels, copy.Pixels, src.Pixels.Length);
            return copy;
        }

        public static Bitmap CreateScaledBitmap(Bitmap src, int dstWidth, int dstHeight, bool filter)
        {
            var dst = new Bitmap(dstWidth, dstHeight);
            // The filter flag is ignored: each pixel copies its nearest source pixel, where
            // Android blends neighbors when filter is true.
            for (var y = 0; y < dstHeight; y++)
                for (var x = 0; x < dstWidth; x++)
                    dst.Pixels[y * dstWidth + x] = src.Pixels[(y * src.Height / dstHeight) * src.Width + x * src.Width / dstWidth];
            return dst;
        }

        public void Recycle()
        {
            // Android frees the pixels, and reading them afterwards throws; here the array just
            // becomes empty.
            Pixels = new int[0];
        }

        public enum CompressFormat { Jpeg, Png }

        /// <summary>Writes the pixels as a plain PPM image whatever the format asked.</summary>
        public bool Compress(CompressFormat format, int quality, Stream stream)
        {
            var header = Encoding.ASCII.GetBytes("P6\n" + Width + " " + Height + "\n255\n");
            stream.Write(header, 0, header.Length);
            foreach (var p in Pixels)
            {
                stream.WriteByte((byte)(p >> 16));
                stream.WriteByte((byte)(p >> 8));
                stream.WriteByte((byte)p);
            }
            return true;
        }

        internal static Bitmap Load(Stream stream)
        {
            string Token()
            {
                var sb = new StringBuilder();
                int c;
                while ((c = stream.ReadByte()) != -1 && char.IsWhiteSpace((char)c)) { }
                for (; c != -1 && !char.IsWhiteSpace((char)c); c = stream.ReadByte()) sb.Append((char)c);
                return sb.ToString();
            }
            if (Token() != "P6") return null;
            var bmp = new Bitmap(int.Parse(Token()), int.Parse(Token()));
            Token();
            for (var i = 0; i < bmp.Pixels.Length; i++)
                bmp.Pixels[i] = unchecked((int)0xFF000000) | (stream.ReadByte() << 16) | (stream.ReadByte() << 8) | stream.ReadByte();
            return bmp;
        }
    }

    public static class BitmapFactory
    {
        public static Bitmap DecodeFile(string pathName)
        {
            // Only P6 PPM files decode here; Android reads formats such as PNG and JPEG.
            if (!System.IO.File.Exists(pathName)) return null;
            using (var fs = System.IO.File.OpenRead(pathName))
                return Bitmap.Load(fs);
        }
    }

    public struct Color
    {
        public byte A { get; }
        public byte R { get; }
        public byte G { get; }
        public byte B { get; }

        public Color(int r, int g, int b, int a = 255)
        {
            R = (byte)r; G = (byte)g; B = (byte)b; A = (byte)a;
        }
    }
}
