/*
 * Wraps an Android Bitmap and can decode one from a stream or file, save it as JPEG or PNG, scale
 * it and rotate it. ResizeMax and Rotate each return a new XImage built around the resulting
 * bitmap.
 */
using System;
using Android.App;
using Android.Content;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.OS;
using Android.Graphics;
using System.IO;
using Android.Hardware;

using FenneRo;

namespace LordaRel.XImage
{
    public class XImage
    {
        public Bitmap image;

        public XImage()
        {
        }

        public static XImage FromStream(Stream stream)
        {
            // BitmapFactory returns null for data it cannot decode, so image may be null.
            return new XImage() { image = Android.Graphics.BitmapFactory.DecodeStream(stream) };
        }

        public static XImage FromFile(string fname)
        {
            return new XImage() { image = Android.Graphics.BitmapFactory.DecodeFile(fname) };
        }

        public static XImage FromBundle(string fname)
        {
            XImage x = new XImage();
            return x;
        }

        public void SaveFileJpeg(string fname)
        {
            // FileMode.Create overwrites an existing file, and the quality of 90 only affects JPEG
            // because PNG is lossless.
            using (var fs = File.Open(fname, FileMode.Create))
                image.Compress(Bitmap.CompressFormat.Jpeg, 90, fs);
        }

        public void SaveFilePng(string fname)
        {
            using (var fs = File.Open(fname, FileMode.Create))
                image.Compress(Bitmap.CompressFormat.Png, 90, fs);
        }

        public XImage ResizeMax(float x, float y)
        {
            return new XImage() { image = scaleDown(image, x, true) };
        }

        public static Bitmap scaleDown(Bitmap realImage, float maxImageSize,
            bool filter)
        {
            // Taking the smaller ratio fits both sides within maxImageSize and keeps the aspect
            // ratio: 4000x3000 with 1000 gives ratio 0.25 and a 1000x750 result. Smaller images
            // are enlarged the same way, and each side stays at least 1 pixel.
            float ratio = Math.Min(
                    maxImageSize / realImage.Width,
                    maxImageSize / realImage.Height);
            int width = Math.Max(1, (int)Math.Round(ratio * realImage.Width));
            int height = Math.Max(1, (int)Math.Round(ratio * realImage.Height));

            Bitmap newBitmap = Bitmap.CreateScaledBitmap(realImage, width,
                    height, filter);
            return newBitmap;
        }

        public XImage Rotate(float angle)
        {
            var x = new XImage();
            Matrix mtx = new Matrix();
            mtx.PostRotate(angle);
            // The source bitmap is left as is, and for angles that are not multiples of 90 the
            // result can be larger than the source.
            x.image = Bitmap.CreateBitmap(this.image, 0, 0, image.Width, image.Height, mtx, true);
            return x;
        }
    }
}
