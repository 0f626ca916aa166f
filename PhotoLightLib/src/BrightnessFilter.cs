/*
 * Shifts every colour channel of each pixel by Diff, clamped to 0-255, and leaves alpha alone. The
 * pixels are rewritten in place on the bitmap passed in, and a copy taken first is what Undo hands
 * back.
 */
using System.Windows.Media.Effects;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace PhotoLightLib {
    /// <summary>
    /// Brightness Effect Filtresi.
    /// </summary>
    public class BrightnessFilter : Filter {
        public override WriteableBitmap Apply(WriteableBitmap bmp) {
            // Taken before any pixel changes, because the loop below writes into this same bitmap.
            oldBitmap = bmp.Clone();
            int _bright = diff;

            for (int i = 0; i < bmp.Pixels.Length; i++) { // pixelleri bul
                int color_pixel = bmp.Pixels[i];

                byte A = (byte)(color_pixel >> 24);  // appliable renkler
                byte R = (byte)(color_pixel >> 16);
                byte G = (byte)(color_pixel >> 8);
                byte B = (byte)(color_pixel);

                // With Diff at zero the pixel is left as it was, and a negative Diff darkens.
                if (_bright != 0) { // eğer 0 değilse(eğer 0'sa zaten brighness olmucak)
                    int Rlevel = R + _bright;
                    int Glevel = G + _bright;
                    int Blevel = B + _bright;

                    // Clamping keeps each result inside its own byte: R 250 with Diff 20 gives
                    // 270, which is stored as 255.
                    Color newcolor = ColorBoundaries(A, Rlevel, Glevel, Blevel);
                    bmp.Pixels[i] = (newcolor.A << 24) | (newcolor.R << 16) | (newcolor.G << 8) | (newcolor.B);
                }
            }

            return base.Apply(bmp);
        }

        /// <summary>
        /// Normalde Brightness'ın Undo'sunu yapamazsınız, bu yüzden eski bitmap döndürülüyor.
        /// </summary>
        /// <param name="bmp"></param>
        /// <returns></returns>
        public override WriteableBitmap Undo(WriteableBitmap bmp) {
            return base.Undo(bmp);
        }

        public override string ToString() {
            return "Brightness";
        }
    }
}
