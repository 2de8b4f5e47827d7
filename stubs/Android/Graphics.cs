// Stand-in for Android (Mono.Android): Android.Graphics, written from the app's calls. Bitmaps are
// real pictures through System.Drawing.
using System;
using System.IO;

namespace Android.Graphics
{
    public class Bitmap : Java.Lang.Object
    {
        internal Bitmap(System.Drawing.Bitmap image)
        {
            Image = image;
        }

        internal System.Drawing.Bitmap Image { get; }

        public int Width
        {
            get { return Image.Width; }
        }

        public int Height
        {
            get { return Image.Height; }
        }

        public bool Compress(CompressFormat format, int quality, Stream stream)
        {
            Image.Save(stream, System.Drawing.Imaging.ImageFormat.Png);
            return true;
        }

        public static Bitmap CreateScaledBitmap(Bitmap src, int dstWidth, int dstHeight, bool filter)
        {
            return new Bitmap(new System.Drawing.Bitmap(src.Image, dstWidth, dstHeight));
        }

        public enum CompressFormat
        {
            Png
        }
    }

    public static class BitmapFactory
    {
        /// <summary>
        /// Null when the file is missing or is no picture, as on Android.
        /// </summary>
        public static Bitmap DecodeFile(string pathName)
        {
            return File.Exists(pathName) ? DecodeByteArray(File.ReadAllBytes(pathName), 0, (int)new FileInfo(pathName).Length) : null;
        }

        public static Bitmap DecodeByteArray(byte[] data, int offset, int length)
        {
            try
            {
                using (var stream = new MemoryStream(data, offset, length))
                using (var image = System.Drawing.Image.FromStream(stream))
                {
                    return new Bitmap(new System.Drawing.Bitmap(image));
                }
            }
            catch (ArgumentException)
            {
                return null;
            }
        }

        public class Options : Java.Lang.Object
        {
            public int InSampleSize { get; set; }
        }
    }

    public struct Color
    {
        public static Color Black
        {
            get { return new Color(); }
        }

        public static Color White
        {
            get { return new Color(); }
        }
    }
}

namespace Android.Graphics.Drawables
{
    // The app imports this namespace for nothing in it; a namespace needs one type to exist.
    internal class Namespace
    {
    }
}
