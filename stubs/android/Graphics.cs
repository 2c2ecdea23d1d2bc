// Stand-in of the Android graphics members that the app calls; bitmaps are System.Drawing's.
using System;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using AndroidHost;
using SD = System.Drawing;

namespace Android.Graphics
{
    public struct Color
    {
        internal int argb;

        public static Color Argb(int a, int r, int g, int b)
        {
            return new Color { argb = (a << 24) | (r << 16) | (g << 8) | b };
        }

        public static Color Rgb(int r, int g, int b)
        {
            return Argb(255, r, g, b);
        }

        /// <summary>"#rrggbb" or "#aarrggbb".</summary>
        public static Color ParseColor(string text)
        {
            uint v = Convert.ToUInt32(text.TrimStart('#'), 16);
            if (text.Length == 7) v |= 0xff000000;
            return new Color { argb = (int)v };
        }

        public static readonly Color Black = Rgb(0, 0, 0);
        public static readonly Color White = Rgb(255, 255, 255);
        public static readonly Color LightGray = Rgb(204, 204, 204);
        public static readonly Color Transparent = Argb(0, 0, 0, 0);

        public static bool operator ==(Color a, Color b)
        {
            return a.argb == b.argb;
        }

        public static bool operator !=(Color a, Color b)
        {
            return a.argb != b.argb;
        }

        public override bool Equals(object o)
        {
            return o is Color && ((Color)o).argb == argb;
        }

        public override int GetHashCode()
        {
            return argb;
        }

        public override string ToString()
        {
            return "#" + (argb & 0xffffff).ToString("x6");
        }
    }

    public class Bitmap : Java.Lang.Object
    {
        internal SD.Bitmap bmp;

        public enum Config
        {
            Argb8888,
        }

        public enum CompressFormat
        {
            Jpeg,
            Png,
        }

        internal Bitmap(SD.Bitmap bmp)
        {
            this.bmp = bmp;
        }

        public int Width { get { return bmp.Width; } }
        public int Height { get { return bmp.Height; } }

        public bool Compress(CompressFormat format, int quality, Stream stream)
        {
            if (format == CompressFormat.Png)
            {
                bmp.Save(stream, ImageFormat.Png);
                return true;
            }
            ImageCodecInfo jpeg = Array.Find(ImageCodecInfo.GetImageEncoders(), c => c.FormatID == ImageFormat.Jpeg.Guid);
            var ps = new EncoderParameters(1);
            ps.Param[0] = new EncoderParameter(Encoder.Quality, (long)quality);
            bmp.Save(stream, jpeg, ps);
            return true;
        }

        public static Bitmap CreateBitmap(int width, int height, Config config)
        {
            return new Bitmap(new SD.Bitmap(width, height, PixelFormat.Format32bppArgb));
        }

        /// <summary>The part x, y, width, height of source, turned by the matrix's angle.</summary>
        public static Bitmap CreateBitmap(Bitmap source, int x, int y, int width, int height, Matrix m, bool filter)
        {
            double rad = m.angle * Math.PI / 180;
            double cos = Math.Abs(Math.Cos(rad)), sin = Math.Abs(Math.Sin(rad));
            int w = (int)Math.Round(width * cos + height * sin);
            int h = (int)Math.Round(width * sin + height * cos);
            var result = new SD.Bitmap(Math.Max(1, w), Math.Max(1, h), PixelFormat.Format32bppArgb);
            using (var g = SD.Graphics.FromImage(result))
            {
                g.InterpolationMode = filter ? InterpolationMode.HighQualityBicubic : InterpolationMode.NearestNeighbor;
                g.TranslateTransform(w / 2f, h / 2f);
                g.RotateTransform(m.angle);
                g.DrawImage(source.bmp, new SD.Rectangle(-width / 2, -height / 2, width, height), new SD.Rectangle(x, y, width, height), SD.GraphicsUnit.Pixel);
            }
            return new Bitmap(result);
        }

        public static Bitmap CreateScaledBitmap(Bitmap source, int width, int height, bool filter)
        {
            var result = new SD.Bitmap(width, height, PixelFormat.Format32bppArgb);
            using (var g = SD.Graphics.FromImage(result))
            {
                g.InterpolationMode = filter ? InterpolationMode.HighQualityBicubic : InterpolationMode.NearestNeighbor;
                g.DrawImage(source.bmp, 0, 0, width, height);
            }
            return new Bitmap(result);
        }
    }

    public static class BitmapFactory
    {
        /// <summary>Null when the stream holds no picture.</summary>
        public static Bitmap DecodeStream(Stream stream)
        {
            try
            {
                var ms = new MemoryStream();
                stream.CopyTo(ms);
                var bmp = new SD.Bitmap(ms);
                return bmp.Width > 0 ? new Bitmap(bmp) : null;
            }
            catch (Exception)
            {
                return null;
            }
        }

        public static Bitmap DecodeFile(string path)
        {
            try
            {
                using (var f = File.OpenRead(path))
                    return DecodeStream(f);
            }
            catch (IOException)
            {
                return null;
            }
        }
    }

    public class Canvas
    {
        internal Bitmap bitmap;

        public Canvas(Bitmap bitmap)
        {
            this.bitmap = bitmap;
        }
    }

    public class Matrix
    {
        internal float angle;

        public bool PostRotate(float degrees)
        {
            angle += degrees;
            return true;
        }
    }
}

namespace Android.Graphics.Drawables
{
    public class Drawable : Java.Lang.Object
    {
        internal string name;
    }
}
