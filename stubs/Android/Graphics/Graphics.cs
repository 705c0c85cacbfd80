// Stand-in for Android.Graphics: colours, a Canvas that records the text drawn on it, and
// bitmaps that are only a size: decoding reads a JPEG's or PNG's header, Compress writes a
// plain grey JPEG of the bitmap's size. No renderer is rebuilt.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace Android.Graphics
{
    public struct Color
    {
        public Color(int r, int g, int b)
        {
            R = (byte)r;
            G = (byte)g;
            B = (byte)b;
        }

        public byte R { get; }
        public byte G { get; }
        public byte B { get; }

        public static Color White => new Color(255, 255, 255);
        public static Color Black => new Color(0, 0, 0);
        public static Color Rgb(int r, int g, int b) => new Color(r, g, b);

        /// <summary>"#RRGGBB".</summary>
        public static Color ParseColor(string text)
        {
            var value = uint.Parse(text.TrimStart('#'), NumberStyles.HexNumber);
            // Android's ParseColor also takes "#AARRGGBB" and colour names such as "red". Here a
            // name throws a FormatException, and an alpha pair is read but dropped, since Color
            // keeps only R, G and B.
            return new Color((int)(value >> 16) & 255, (int)(value >> 8) & 255, (int)value & 255);
        }
    }

    public class Typeface : Java.Lang.Object
    {
        public static Typeface Serif { get; } = new Typeface();
        public static Typeface SansSerif { get; } = new Typeface();
    }

    public enum TypefaceStyle
    {
        Normal,
        Bold
    }

    public class Point : Java.Lang.Object
    {
        public int X { get; set; }
        public int Y { get; set; }
    }

    public class Paint : Java.Lang.Object
    {
        public Color Color { get; set; }
        public float TextSize { get; set; }
        public float StrokeWidth { get; set; }
    }

    /// <summary>Records what is drawn: each text, and each line as "line x1,y1-x2,y2".</summary>
    public class Canvas : Java.Lang.Object
    {
        /// <summary>
        /// These sizes are fixed, unlike Android, where a Canvas gives the size of the bitmap it
        /// draws on.
        /// </summary>
        public int Width => 1080;
        public int Height => 600;
        public IList<string> DrawnText { get; } = new List<string>();

        public void DrawText(string text, float x, float y, Paint paint) => DrawnText.Add(text);

        public void DrawLine(float startX, float startY, float stopX, float stopY, Paint paint)
            => DrawnText.Add(string.Format(CultureInfo.InvariantCulture, "line {0:0},{1:0}-{2:0},{3:0}", startX, startY, stopX, stopY));
    }

    public class Bitmap : Java.Lang.Object
    {
        public Bitmap(int width, int height)
        {
            Width = width;
            Height = height;
        }

        public int Width { get; private set; }
        public int Height { get; private set; }
        public bool IsRecycled { get; private set; }

        public void Recycle() => IsRecycled = true;

        public enum CompressFormat
        {
            Jpeg
        }

        /// <summary>
        /// A baseline greyscale JPEG of the bitmap's size whose every block is flat mid-grey:
        /// one-code Huffman tables make each 8x8 block two zero bits.
        /// </summary>
        public bool Compress(CompressFormat format, int quality, Stream stream)
        {
            // Quality is never read here, unlike Android, where it sets how strongly the JPEG is
            // compressed.
            var blocks = ((Width + 7) / 8) * ((Height + 7) / 8);
            var data = new List<byte> { 0xFF, 0xD8 };
            data.AddRange(new byte[] { 0xFF, 0xDB, 0, 67, 0 });
            for (var i = 0; i < 64; i++)
                data.Add(1);
            data.AddRange(new byte[] { 0xFF, 0xC0, 0, 11, 8, (byte)(Height >> 8), (byte)Height, (byte)(Width >> 8), (byte)Width, 1, 1, 0x11, 0 });
            foreach (var table in new byte[] { 0x00, 0x10 })
            {
                data.AddRange(new byte[] { 0xFF, 0xC4, 0, 20, table, 1 });
                data.AddRange(new byte[15]);
                data.Add(0);
            }
            data.AddRange(new byte[] { 0xFF, 0xDA, 0, 8, 1, 1, 0x00, 0, 63, 0 });
            var bits = blocks * 2;
            data.AddRange(new byte[bits / 8]);
            if (bits % 8 != 0)
                data.Add((byte)(0xFF >> (bits % 8)));
            data.AddRange(new byte[] { 0xFF, 0xD9 });
            stream.Write(data.ToArray(), 0, data.Count);
            return true;
        }
    }

    public static class BitmapFactory
    {
        public class Options : Java.Lang.Object
        {
            public bool InJustDecodeBounds { get; set; }
            public int InSampleSize { get; set; }
            public bool InPurgeable { get; set; }
            public int OutWidth { get; set; }
            public int OutHeight { get; set; }
        }

        /// <summary>The image's size from its header; null (and -1 sizes) for a file that is not a JPEG or PNG.</summary>
        public static Bitmap DecodeFile(string pathName, Options options)
        {
            options.OutWidth = options.OutHeight = -1;
            if (!File.Exists(pathName))
                return null;
            var bytes = File.ReadAllBytes(pathName);
            if (bytes.Length > 24 && bytes[0] == 0x89 && bytes[1] == 'P')
            {
                options.OutWidth = bytes[16] << 24 | bytes[17] << 16 | bytes[18] << 8 | bytes[19];
                options.OutHeight = bytes[20] << 24 | bytes[21] << 16 | bytes[22] << 8 | bytes[23];
            }
            for (var i = 2; bytes.Length > 1 && bytes[0] == 0xFF && bytes[1] == 0xD8 && i + 8 < bytes.Length;)
            {
                var marker = bytes[i + 1];
                if (marker >= 0xC0 && marker <= 0xCF && marker != 0xC4 && marker != 0xC8 && marker != 0xCC)
                {
                    options.OutHeight = bytes[i + 5] << 8 | bytes[i + 6];
                    options.OutWidth = bytes[i + 7] << 8 | bytes[i + 8];
                    break;
                }
                i += 2 + (bytes[i + 2] << 8 | bytes[i + 3]);
            }
            if (options.OutWidth < 0 || options.InJustDecodeBounds)
                return null;
            // As Android's decoder: the sample size is rounded down to a power of two.
            var sample = 1;
            while (sample * 2 <= options.InSampleSize)
                sample *= 2;
            // On a full decode, Android sets OutWidth and OutHeight to the sampled bitmap's size.
            // Here they keep the size read from the header.
            return new Bitmap(options.OutWidth / sample, options.OutHeight / sample);
        }
    }
}

namespace Android.Graphics.Drawables
{
    public class BitmapDrawable : Java.Lang.Object
    {
        public BitmapDrawable(Bitmap bitmap)
        {
            Bitmap = bitmap;
        }

        public Bitmap Bitmap { get; private set; }
    }
}
