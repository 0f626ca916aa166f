using System;
using System.Windows;
using System.Windows.Media.Imaging;
using PhotoLightLib;

namespace PhotoLight
{
    /// <summary>
    /// The editor's filters. Most hand on to PhotoLightLib; sepia, invert, pligra and 1989 are
    /// per-pixel colour transforms of the app's own. Like the library's, they return the filtered
    /// bitmap, which may be the given one changed in place.
    /// </summary>
    public static class Filters
    {
        public static WriteableBitmap ToGrayscale(WriteableBitmap bitmap)
        {
            return new GrayscaleFilter().Apply(bitmap);
        }

        public static WriteableBitmap Sharpen(WriteableBitmap bitmap)
        {
            return new SharpenFilter().Apply(bitmap);
        }

        public static WriteableBitmap RemoveNoise(WriteableBitmap bitmap)
        {
            return new NoiseFilter().Apply(bitmap);
        }

        public static WriteableBitmap Emboss(WriteableBitmap bitmap)
        {
            return new EmbossFilter().Apply(bitmap);
        }

        public static WriteableBitmap Blur(WriteableBitmap bitmap)
        {
            return new BlurFilter().Apply(bitmap);
        }

        /// <summary>Returns a new bitmap and leaves the given one as it was, unless inPlace is true.</summary>
        public static WriteableBitmap ChangeContrast(WriteableBitmap bitmap, float value, bool inPlace = false)
        {
            return new ContrastFilter { Diff = (int)value }.Apply(inPlace ? bitmap : bitmap.Clone());
        }

        /// <summary>Returns a new bitmap and leaves the given one as it was, unless inPlace is true.</summary>
        public static WriteableBitmap ChangeBrightness(WriteableBitmap bitmap, float value, bool inPlace = false)
        {
            return new BrightnessFilter { Diff = (int)value }.Apply(inPlace ? bitmap : bitmap.Clone());
        }

        /// <summary>The classic sepia tone: each channel a weighted mix of all three.</summary>
        public static WriteableBitmap Sepia(WriteableBitmap bitmap)
        {
            return PerPixel(bitmap, (r, g, b) => new[] {
                0.393 * r + 0.769 * g + 0.189 * b,
                0.349 * r + 0.686 * g + 0.168 * b,
                0.272 * r + 0.534 * g + 0.131 * b });
        }

        public static WriteableBitmap Invert(WriteableBitmap bitmap)
        {
            return PerPixel(bitmap, (r, g, b) => new double[] { 255 - r, 255 - g, 255 - b });
        }

        /// <summary>A pale, cool print: each channel a third of the way to the pixel's grey, red down 10 and blue up 20.</summary>
        public static WriteableBitmap Pligra(WriteableBitmap bitmap)
        {
            return PerPixel(bitmap, (r, g, b) =>
            {
                double grey = 0.3 * r + 0.59 * g + 0.11 * b;
                return new[] { (2 * r + grey) / 3 - 10, (2 * g + grey) / 3, (2 * b + grey) / 3 + 20 };
            });
        }

        /// <summary>A warm, faded print of 1989: contrast eased to three quarters around 128, red up 25 and blue down 25.</summary>
        public static WriteableBitmap Filter1989(WriteableBitmap bitmap)
        {
            return PerPixel(bitmap, (r, g, b) => new[] {
                128 + (r - 128) * 0.75 + 25,
                128 + (g - 128) * 0.75,
                128 + (b - 128) * 0.75 - 25 });
        }

        /// <summary>Cuts the region out of App's full photo.</summary>
        public static void ApplyCrop(int x, int y, int width, int height)
        {
            App app = (App)Application.Current;
            app.LoadedPhoto = app.LoadedPhoto.Crop(x, y, width, height);
        }

        /// <summary>Changes each pixel in place by the transform, clamped to 0-255; alpha is kept.</summary>
        private static WriteableBitmap PerPixel(WriteableBitmap bitmap, Func<int, int, int, double[]> transform)
        {
            int[] pixels = bitmap.Pixels;
            for (int i = 0; i < pixels.Length; i++)
            {
                int p = pixels[i];
                double[] c = transform((p >> 16) & 0xFF, (p >> 8) & 0xFF, p & 0xFF);
                pixels[i] = (p & unchecked((int)0xFF000000)) | (Clamp(c[0]) << 16) | (Clamp(c[1]) << 8) | Clamp(c[2]);
            }
            return bitmap;
        }

        private static int Clamp(double value)
        {
            return (int)Math.Max(0, Math.Min(255, value));
        }
    }
}
