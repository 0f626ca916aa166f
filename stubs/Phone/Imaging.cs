// Stand-in for the phone's imaging: Silverlight's Color, ImageSource, BitmapSource, BitmapImage and
// WriteableBitmap, the WriteableBitmapEx extension methods the filters call, and the phone's JPEG
// extensions (SaveJpeg, LoadJpeg), which hand on to SkiaSharp.
using System;
using System.IO;
using SkiaSharp;

namespace System.Windows.Media
{
    /// <summary>
    /// Color, the bitmaps, the WriteableBitmapEx calls and the JPEG extensions, all backed by
    /// SkiaSharp. SetSource or LoadJpeg decodes a stream, converts it to BGRA bytes and copies them
    /// into Pixels, one int per pixel, so that each int reads as ARGB. ToSkia copies the ints back
    /// for SaveJpeg, which first resizes bilinearly when the target size differs from the bitmap's.
    /// Convolute, Resize, Rotate, Crop and Clone never change the bitmap they are called on; they
    /// always return a new one.
    /// </summary>
    public struct Color
    {
        public byte A, R, G, B;

        public static Color FromArgb(byte a, byte r, byte g, byte b)
        {
            return new Color { A = a, R = r, G = g, B = b };
        }
    }

    public static class Colors
    {
        public static Color White { get { return Color.FromArgb(255, 255, 255, 255); } }
        public static Color Black { get { return Color.FromArgb(255, 0, 0, 0); } }
        public static Color DarkGray { get { return Color.FromArgb(255, 169, 169, 169); } }
    }

    public abstract class ImageSource : DependencyObject { }
}

namespace System.Windows.Media.Effects
{
    /// <summary>Only here because the filters import the namespace.</summary>
    public abstract class Effect { }
}

namespace System.Windows.Media.Imaging
{
    public abstract class BitmapSource : ImageSource
    {
        public int PixelWidth { get; protected set; }
        public int PixelHeight { get; protected set; }

        /// <summary>Decodes a JPEG or PNG stream into this bitmap, taking the picture's own size.</summary>
        public void SetSource(Stream stream)
        {
            using (SKBitmap decoded = SKBitmap.Decode(stream))
            {
                if (decoded == null)
                    throw new ArgumentException("The stream holds no picture that can be decoded.");
                Take(decoded);
            }
        }

        internal virtual void Take(SKBitmap decoded)
        {
            PixelWidth = decoded.Width;
            PixelHeight = decoded.Height;
        }
    }

    /// <summary>Only declared, as a field of PhotoView.</summary>
    public class BitmapImage : BitmapSource { }

    /// <summary>Pixels holds one int a pixel, ARGB, row by row.</summary>
    public class WriteableBitmap : BitmapSource
    {
        private int[] pixels;

        public int[] Pixels
        {
            get { System.Windows.Threading.Dispatcher.Current.VerifyAccess(); return pixels; }
            private set { pixels = value; }
        }

        public WriteableBitmap(int width, int height)
        {
            PixelWidth = width;
            PixelHeight = height;
            Pixels = new int[width * height];
        }

        internal override void Take(SKBitmap decoded)
        {
            using (SKBitmap bgra = decoded.Copy(SKColorType.Bgra8888))
            {
                base.Take(decoded);
                Pixels = new int[PixelWidth * PixelHeight];
                System.Runtime.InteropServices.Marshal.Copy(bgra.GetPixels(), Pixels, 0, Pixels.Length);
            }
        }

        internal SKBitmap ToSkia()
        {
            var bitmap = new SKBitmap(new SKImageInfo(PixelWidth, PixelHeight, SKColorType.Bgra8888, SKAlphaType.Unpremul));
            System.Runtime.InteropServices.Marshal.Copy(Pixels, 0, bitmap.GetPixels(), Pixels.Length);
            return bitmap;
        }
    }

    /// <summary>The phone's JPEG extensions.</summary>
    public static class Extensions
    {
        /// <summary>Encodes the bitmap scaled to width x height; orientation is not used.</summary>
        public static void SaveJpeg(this WriteableBitmap bitmap, Stream targetStream, int targetWidth, int targetHeight, int orientation, int quality)
        {
            WriteableBitmap scaled = bitmap;
            if (targetWidth != bitmap.PixelWidth || targetHeight != bitmap.PixelHeight)
                scaled = bitmap.Resize(targetWidth, targetHeight, WriteableBitmapExtensions.Interpolation.Bilinear);
            using (SKBitmap skia = scaled.ToSkia())
            using (SKData data = skia.Encode(SKEncodedImageFormat.Jpeg, quality))
            {
                data.SaveTo(targetStream);
            }
        }

        public static void LoadJpeg(this WriteableBitmap bitmap, Stream sourceStream)
        {
            bitmap.SetSource(sourceStream);
        }
    }

    /// <summary>The WriteableBitmapEx calls that PhotoLight makes.</summary>
    public static class WriteableBitmapExtensions
    {
        public enum Interpolation { Bilinear }

        public static readonly int[,] KernelGaussianBlur5x5 = {
            { 1,  4,  7,  4, 1 },
            { 4, 16, 26, 16, 4 },
            { 7, 26, 41, 26, 7 },
            { 4, 16, 26, 16, 4 },
            { 1,  4,  7,  4, 1 }
        };

        /// <summary>
        /// Convolutes the colour channels with the kernel, whose weights are divided by their sum
        /// (taken as 1 where it is 0); pixels past an edge repeat the edge. Alpha is kept.
        /// </summary>
        public static WriteableBitmap Convolute(this WriteableBitmap bmp, int[,] kernel)
        {
            int kh = kernel.GetLength(0), kw = kernel.GetLength(1);
            int sum = 0;
            foreach (int k in kernel)
                sum += k;
            if (sum == 0)
                sum = 1;
            int w = bmp.PixelWidth, h = bmp.PixelHeight;
            var result = new WriteableBitmap(w, h);
            int[] source = bmp.Pixels, target = result.Pixels;
            for (int y = 0; y < h; y++)
            {
                for (int x = 0; x < w; x++)
                {
                    int r = 0, g = 0, b = 0;
                    for (int ky = 0; ky < kh; ky++)
                    {
                        int sy = Math.Min(h - 1, Math.Max(0, y + ky - kh / 2));
                        for (int kx = 0; kx < kw; kx++)
                        {
                            int sx = Math.Min(w - 1, Math.Max(0, x + kx - kw / 2));
                            int p = source[sy * w + sx];
                            int k = kernel[ky, kx];
                            r += ((p >> 16) & 0xFF) * k;
                            g += ((p >> 8) & 0xFF) * k;
                            b += (p & 0xFF) * k;
                        }
                    }
                    int a = source[y * w + x] >> 24 & 0xFF;
                    target[y * w + x] = Pack(a, r / sum, g / sum, b / sum);
                }
            }
            return result;
        }

        private static int Pack(int a, int r, int g, int b)
        {
            r = Math.Min(255, Math.Max(0, r));
            g = Math.Min(255, Math.Max(0, g));
            b = Math.Min(255, Math.Max(0, b));
            return (a << 24) | (r << 16) | (g << 8) | b;
        }

        /// <summary>Scales to width x height, each channel interpolated between the four nearest pixels.</summary>
        public static WriteableBitmap Resize(this WriteableBitmap bmp, int width, int height, Interpolation interpolation)
        {
            var result = new WriteableBitmap(width, height);
            int w = bmp.PixelWidth, h = bmp.PixelHeight;
            if (w == 0 || h == 0)
                return result;
            double xs = (double)w / width, ys = (double)h / height;
            int[] source = bmp.Pixels, target = result.Pixels;
            for (int y = 0; y < height; y++)
            {
                double fy = Math.Max(0, (y + 0.5) * ys - 0.5);
                int y0 = Math.Min(h - 1, (int)fy), y1 = Math.Min(h - 1, y0 + 1);
                double dy = fy - y0;
                for (int x = 0; x < width; x++)
                {
                    double fx = Math.Max(0, (x + 0.5) * xs - 0.5);
                    int x0 = Math.Min(w - 1, (int)fx), x1 = Math.Min(w - 1, x0 + 1);
                    double dx = fx - x0;
                    int c00 = source[y0 * w + x0], c10 = source[y0 * w + x1];
                    int c01 = source[y1 * w + x0], c11 = source[y1 * w + x1];
                    int pixel = 0;
                    for (int shift = 0; shift < 32; shift += 8)
                    {
                        double top = (c00 >> shift & 0xFF) * (1 - dx) + (c10 >> shift & 0xFF) * dx;
                        double bottom = (c01 >> shift & 0xFF) * (1 - dx) + (c11 >> shift & 0xFF) * dx;
                        pixel |= (int)Math.Round(top * (1 - dy) + bottom * dy) << shift;
                    }
                    target[y * width + x] = pixel;
                }
            }
            return result;
        }

        /// <summary>Turns clockwise by 90, 180 or 270 degrees; any other angle gives a copy.</summary>
        public static WriteableBitmap Rotate(this WriteableBitmap bmp, int angle)
        {
            int w = bmp.PixelWidth, h = bmp.PixelHeight;
            angle = ((angle % 360) + 360) % 360;
            if (angle != 90 && angle != 180 && angle != 270)
                return bmp.Clone();
            var result = angle == 180 ? new WriteableBitmap(w, h) : new WriteableBitmap(h, w);
            int[] source = bmp.Pixels, turned = result.Pixels;
            for (int y = 0; y < h; y++)
            {
                for (int x = 0; x < w; x++)
                {
                    int target;
                    if (angle == 90)
                        target = x * h + (h - 1 - y);
                    else if (angle == 180)
                        target = (h - 1 - y) * w + (w - 1 - x);
                    else
                        target = (w - 1 - x) * h + y;
                    turned[target] = source[y * w + x];
                }
            }
            return result;
        }

        /// <summary>Cuts out the region, limited to the picture.</summary>
        public static WriteableBitmap Crop(this WriteableBitmap bmp, int x, int y, int width, int height)
        {
            x = Math.Max(0, Math.Min(x, bmp.PixelWidth));
            y = Math.Max(0, Math.Min(y, bmp.PixelHeight));
            width = Math.Max(0, Math.Min(width, bmp.PixelWidth - x));
            height = Math.Max(0, Math.Min(height, bmp.PixelHeight - y));
            var result = new WriteableBitmap(width, height);
            for (int row = 0; row < height; row++)
                Array.Copy(bmp.Pixels, (y + row) * bmp.PixelWidth + x, result.Pixels, row * width, width);
            return result;
        }

        public static WriteableBitmap Clone(this WriteableBitmap bmp)
        {
            var result = new WriteableBitmap(bmp.PixelWidth, bmp.PixelHeight);
            Array.Copy(bmp.Pixels, result.Pixels, bmp.Pixels.Length);
            return result;
        }

        public static Color GetPixel(this WriteableBitmap bmp, int x, int y)
        {
            int p = bmp.Pixels[y * bmp.PixelWidth + x];
            return Color.FromArgb((byte)(p >> 24), (byte)(p >> 16), (byte)(p >> 8), (byte)p);
        }
    }
}
