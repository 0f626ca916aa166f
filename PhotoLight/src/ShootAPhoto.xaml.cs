/*
 * Keeps an edited photo at full resolution alongside a downscaled preview, and exposes its pixel
 * dimensions and JPEG size as bindable properties. Each edit method first saves a clone of the
 * current full image in a three-entry undo history. It then replaces the full image with the
 * output of a PhotoLightLib filter or a crop, and rebuilds the preview through Analyze. Analyze
 * also refreshes Width, Height, Dimension and Size. GetLastBitmap restores the newest saved state
 * the same way. ApplyResize reads the ratio last stored by CalculateDimensions(float), so that
 * call must come first for a resize to use a new ratio.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using Microsoft.Phone.Controls;
using Microsoft.Devices;
using System.IO;
using System.Windows.Media.Imaging;
using Coding4Fun.Phone.Controls;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading;

using System.Windows.Resources;
using System.Security;
using System.Security.Cryptography;
using Microsoft.Phone.Shell;
namespace PhotoLight
{
    public class PhotoManager : INotifyPropertyChanged
    {
        private int height;

        public int Height
        {
            get { return height; }
            // Dimension is rebuilt from both backing fields, so when Height is set before Width,
            // as CalculateDimensions does, it briefly pairs the new height with the old width and
            // only reaches the final "WxH" text after the second setter.
            set { height = value; Dimension = width.ToString() + "x" + height.ToString(); OnPropertyChanged("Height"); }
        }

        private int width;

        public int Width
        {
            get { return width; }
            set { width = value; Dimension = width.ToString() + "x" + height.ToString(); OnPropertyChanged("Width"); }
        }

        private string dimension = "0x0";

        public string Dimension
        {
            get { return dimension; }
            set { dimension = value; OnPropertyChanged("Dimension"); }
        }

        private string size = "0 KB";

        public string Size
        {
            get { return size; }
            set { size = value; OnPropertyChanged("Size"); }
        }

        /// <summary>
        /// Full-resolution working image: every filter reads and replaces this one, and
        /// GetImageBuffer and GetBitmap hand it out.
        /// </summary>
        public WriteableBitmap _originalBitmap;
        /// <summary>
        /// Preview produced by Analyze to fit a 400 by 420 box; the Apply methods return this
        /// rather than the full image.
        /// </summary>
        public WriteableBitmap _bitmap;
        private bool cropping;
        /// <summary>
        /// Undo history of full-resolution clones, newest last, capped at three entries by AddOld.
        /// </summary>
        private List<WriteableBitmap> _oldBitmaps = new List<WriteableBitmap>();
        private List<String> _oldStrings = new List<String>();
        private List<PhotoLightLib.Filter> _filtersToApply = new List<PhotoLightLib.Filter>();

        public PhotoManager(WriteableBitmap originalBitmap)
        {
            _originalBitmap = originalBitmap;
            _bitmap = originalBitmap;
            this.Analyze();
            this._oldBitmaps.Clear();
        }

        /// <summary>
        /// Effectue un rééchantillonage sur l'image pour permettre de le manipuler plus facilement
        /// </summary>
        private void Analyze()
        {
            // Scaling always starts again from the full image, so repeated calls never compound
            // the reduction.
            _bitmap = _originalBitmap;

            int width;
            int height;

            width = this._originalBitmap.PixelWidth; // Largeur original de l'image
            height = this._originalBitmap.PixelHeight; // Hauteur original de l'image

            float division = 0;

            float div1 = 0;
            float div2 = 0;

            // The smaller factor makes the whole image fit 400 wide and 420 high with its aspect
            // kept: 800x600 gives 0.5 and 0.7, so 0.5 wins and the preview is 400x300. Images
            // smaller than the box get factors above 1 and are enlarged.
            div1 = 400f / width;
            div2 = 420f / height;

            if (div2 < div1)
            {
                division = div2;
                Convert.ToInt16((this.Width - width * division) / 2);
            }
            else
            {
                division = div1;
                Convert.ToInt16((this.Height - height * division) / 2);
            }

            // The casts truncate, so the preview can be a pixel short of the exact scaled size.
            int nouvelleLargeur = (int)(width * division);
            int nouvelleHauteur = (int)(height * division);

            _bitmap = _bitmap.Resize(nouvelleLargeur, nouvelleHauteur, WriteableBitmapExtensions.Interpolation.Bilinear);

            // Width and Height report the full image's pixel size, not the preview's, and
            // CalculateSize then encodes at that size.
            this.CalculateDimensions();
            this.CalculateSize();
        }

        /// <summary>
        /// Euclid's algorithm by remainders: for 12 and 18, b becomes 6, then a becomes 0, so 6 is
        /// returned. If both inputs are 0 the result is 0.
        /// </summary>
        private int GCD(int a, int b)
        {
            while (a != 0 && b != 0)
            {
                if (a > b)
                    a %= b;
                else
                    b %= a;
            }
            if (a == 0)
                return b;
            return a;
        }

        private void AddOld()
        {
            // Once three states are held, the oldest is dropped by shifting left. For example
            // [A,B,C] becomes [B,C] and then [B,C,new], so at most three undo steps are ever
            // available.
            if (this._oldBitmaps.Count == 3)
            {
                this._oldBitmaps[0] = this._oldBitmaps[1];
                this._oldBitmaps[1] = this._oldBitmaps[2];
                this._oldBitmaps.RemoveAt(2);
                this._oldBitmaps.Add(this._originalBitmap.Clone());
            }
            else
            {
                this._oldBitmaps.Add(this._originalBitmap.Clone());
            }
        }

        public WriteableBitmap ConvertToGrayscale()
        {
            PhotoLightLib.Filter gray = new PhotoLightLib.GrayscaleFilter();

            // Saving before replacing the image lets GetLastBitmap return exactly to the state
            // before this filter. Every other Apply method keeps this same save, replace, then
            // Analyze order.
            this.AddOld();

            _originalBitmap = gray.Apply(_originalBitmap);

            this.Analyze();

            return _bitmap;
        }

        public WriteableBitmap ApplyContrast(int diff)
        {
            PhotoLightLib.Filter contrast = new PhotoLightLib.ContrastFilter();

            contrast.Diff = diff;

            this.AddOld();

            _originalBitmap = contrast.Apply(_originalBitmap);

            this.Analyze();

            return _bitmap;
        }

        public WriteableBitmap ApplyBrigthness(int diff)
        {
            PhotoLightLib.Filter brightness = new PhotoLightLib.BrightnessFilter();

            brightness.Diff = diff;

            this.AddOld();

            _originalBitmap = brightness.Apply(_originalBitmap);

            this.Analyze();

            return _bitmap;
        }

        public WriteableBitmap ApplyResize()
        {
            PhotoLightLib.Filter resize = new PhotoLightLib.ResizeFilter();

            // Uses the ratio stored by the last CalculateDimensions(float) call, 1.0 by default.
            // Analyze does not reset it, so a second resize without a new ratio applies the same
            // factor again.
            resize.Ratio = ratio;

            this.AddOld();

            _originalBitmap = resize.Apply(_originalBitmap);

            this.Analyze();

            return _bitmap;
        }

        public WriteableBitmap ApplyRotate()
        {
            PhotoLightLib.Filter rotate = new PhotoLightLib.RotateFilter();

            this.AddOld();

            _originalBitmap = rotate.Apply(_originalBitmap);

            this.Analyze();

            return _bitmap;
        }

        public WriteableBitmap GetLastBitmap()
        {
            // Needs at least one saved state: with an empty history the index is -1 and the List
            // indexer throws ArgumentOutOfRangeException.
            this._originalBitmap = this._oldBitmaps[this._oldBitmaps.Count - 1];
            this._oldBitmaps.RemoveAt(this._oldBitmaps.Count - 1);

            this.Analyze();

            return _bitmap;
        }

        public byte[] GetImageBuffer()
        {
            using (MemoryStream stream = new MemoryStream())
            {
                // Encodes at the image's own pixel size, orientation 0 and JPEG quality 95, the
                // same quality CalculateSize measures with.
                this._originalBitmap.SaveJpeg(stream, this._originalBitmap.PixelWidth, this._originalBitmap.PixelHeight, 0, 95);

                return stream.ToArray();
            }
        }

        public WriteableBitmap GetBitmap()
        {
            return this._originalBitmap;
        }

        public void CalculateSize(double kbs = 0)
        {
            if (this._bitmap != null)
            {
                using (MemoryStream stream = new MemoryStream())
                {
                    try
                    {
                        // A kbs of 0 means measure the image. Any other value is shown as given,
                        // without the space before "KB".
                        if (kbs == 0)
                        {
                            this._originalBitmap.SaveJpeg(stream, Width, Height, 0, 95);
                            double taille = stream.Length;
                            double unKiloOctetEnOctet = 1024;
                            // Bytes are divided by 1024 and shown with two decimals: 51200 bytes
                            // gives "50.00 KB", with the decimal separator of the current culture.
                            Size = (taille / unKiloOctetEnOctet).ToString("F") + " KB";
                        }
                        else
                        {
                            Size = kbs.ToString("F") + "KB";
                        }
                    }
                    catch
                    {

                    }
                }
            }
        }

        /// <summary>
        /// Scale factor remembered between CalculateDimensions(float) and ApplyResize.
        /// </summary>
        private float ratio = 1.0f;

        public void CalculateDimensions(float _ratio)
        {
            // Stored even when there is no image, so a later ApplyResize still uses it.
            this.ratio = _ratio;
            if (this._originalBitmap != null)
            {
                // The displayed size is scaled and truncated: 1000x800 at 0.5 shows "500x400". The
                // image itself is unchanged until ApplyResize runs.
                this.Height = (int)(this._originalBitmap.PixelHeight * ratio);
                this.Width = (int)(this._originalBitmap.PixelWidth * ratio);
            }
        }

        public void CalculateDimensions()
        {
            if (this._originalBitmap != null)
            {
                this.Height = this._originalBitmap.PixelHeight;
                this.Width = this._originalBitmap.PixelWidth;
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public void OnPropertyChanged(string name)
        {
            // Copying the delegate to a local means a handler removed between the null check and
            // the call cannot cause a null invocation.
            PropertyChangedEventHandler handler = this.PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }
        internal WriteableBitmap ApplySharpen()
        {
            PhotoLightLib.Filter sharpen = new PhotoLightLib.SharpenFilter();

            this.AddOld();

            _originalBitmap = sharpen.Apply(_originalBitmap);

            this.Analyze();

            return _bitmap;
        }

        internal WriteableBitmap ApplyNoise()
        {
            PhotoLightLib.Filter noise = new PhotoLightLib.NoiseFilter();

            this.AddOld();

            _originalBitmap = noise.Apply(_originalBitmap);

            this.Analyze();

            return _bitmap;
        }

        internal WriteableBitmap ApplyEmboss()
        {
            PhotoLightLib.Filter emboss = new PhotoLightLib.EmbossFilter();

            this.AddOld();

            _originalBitmap = emboss.Apply(_originalBitmap);

            this.Analyze();

            return _bitmap;
        }

        internal WriteableBitmap ApplyGaussianBlur()
        {
            PhotoLightLib.Filter blur = new PhotoLightLib.BlurFilter();

            this.AddOld();

            _originalBitmap = blur.Apply(_originalBitmap);

            this.Analyze();

            return _bitmap;
        }

        internal WriteableBitmap ApplyCrop(double x, double y, int width, int height)
        {
            this.AddOld();
            // The coordinates are truncated to whole pixels, and the crop is taken from the full
            // image, not from the preview.
            _originalBitmap = _originalBitmap.Crop((int)x, (int)y, width, height);
            this.Analyze();
            return _bitmap;
        }

    }

}
