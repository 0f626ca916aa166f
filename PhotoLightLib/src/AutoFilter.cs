using System;
using System.Windows.Media.Effects;
using System.Windows.Media.Imaging;
using System.Windows;
using System.Windows.Controls;

namespace PhotoLightLib {
    /// <summary>
    /// Stretches brightness: each pixel's V is spread from the darkest to the brightest onto the
    /// full 0-1 range, alpha kept. A picture whose V is all one value stays as it is.
    /// </summary>
    public class AutoFilter : Filter {

        /// <summary>
        /// Filled with one V value (0-1) per pixel, column by column, then sorted; replaced on every
        /// Apply.
        /// </summary>
        private double[] hsvDoubleValArr;

        public override WriteableBitmap Apply(WriteableBitmap bmp) {
            oldBitmap = bmp.Clone();
            RGBSpace[,] rgblistarray = new RGBSpace[bmp.PixelWidth, bmp.PixelHeight]; // for RGB
            HSVSpace[,] hsvlistarray = new HSVSpace[bmp.PixelWidth, bmp.PixelHeight]; // for HSV
            hsvDoubleValArr = new double[bmp.PixelWidth * bmp.PixelHeight];

            for (int i = 0; i < bmp.PixelWidth; i++) {
                for (int j = 0; j < bmp.PixelHeight; j++) {
                    // GetPixel is called three times per pixel, once for each channel.
                    rgblistarray[i, j].R = bmp.GetPixel(i, j).R; // RGB'de array'e alıyorum o yüzden her bir elemanı almalıyım
                    rgblistarray[i, j].G = bmp.GetPixel(i, j).G;
                    rgblistarray[i, j].B = bmp.GetPixel(i, j).B;
                    hsvlistarray[i, j] = rgblistarray[i, j].ConvertToHSV();
                    // Index i*height+j flattens column i, row j; a 4x3 picture puts (1,2) at index
                    // 5.
                    hsvDoubleValArr[(i * bmp.PixelHeight) + j] = hsvlistarray[i, j].V; // 2D'li arraye girip tek bir array halinde topluyorum(sorting için)
                }
            }

            Array.Sort(hsvDoubleValArr);
            double darkest = hsvDoubleValArr[0], brightest = hsvDoubleValArr[hsvDoubleValArr.Length - 1];
            if (brightest > darkest) {
                for (int i = 0; i < bmp.PixelWidth; i++) {
                    for (int j = 0; j < bmp.PixelHeight; j++) {
                        hsvlistarray[i, j].V = (hsvlistarray[i, j].V - darkest) / (brightest - darkest);
                        RGBSpace rgb = hsvlistarray[i, j].ConvertToRGB();
                        bmp.Pixels[j * bmp.PixelWidth + i] = (bmp.GetPixel(i, j).A << 24) | (rgb.R << 16) | (rgb.G << 8) | rgb.B;
                    }
                }
            }

            return base.Apply(bmp);
        }

        /// <summary>
        /// Auto filtrenin Undo'su eski bitmap'i (oldBitmap) döndürür.
        /// </summary>
        /// <param name="bmp"></param>
        /// <returns></returns>
        public override WriteableBitmap Undo(WriteableBitmap bmp) {
            return base.Undo(bmp);
        }
    }
}
