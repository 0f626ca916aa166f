using System.Windows.Media.Effects;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;


namespace PhotoLightLib {
    /// <summary>
    /// Contrast Effect Filtresi.
    /// </summary>
    public class ContrastFilter : Filter {
        public override WriteableBitmap Apply(WriteableBitmap bmp) {
            oldBitmap = bmp.Clone();
            // Diff is read as a percentage, so 50 gives 0.5, and -100 gives 0, which makes every
            // pixel flat grey.
            float norm_offset = diff / 100.0f; // ekrandan aldırdığımız değeri yüzdeye çeviriyoruz
            float cont = (1 + norm_offset) / 1;
            // The factor is squared; diff 50 gives 1.5 squared, which is 2.25.
            cont *= cont;
            // Fixed point with 15 fraction bits: 2.25 * 32768 = 73728, and the >> 15 below divides
            // it back out.
            int contrast = (int)((cont * 32768)); // değer 32768 olmalı - fixed 
            // http://www.codeproject.com/KB/graphics/PhotoshopFilters6.aspx 'te gördüğünüz değişkenler

            for (int i = 0; i < bmp.Pixels.Length; i++) {
                int color_pixel = bmp.Pixels[i];

                byte A = (byte)(color_pixel >> 24); // ARGB mantığını hatırlarsak en soldakinden en sağdakine ilerledikçe değerlerin değeri azalıyor(kaybolmuyor),
                byte R = (byte)(color_pixel >> 16); // Ayrı renk kanalları sağa kaydırarak ayırıyoruz
                byte G = (byte)(color_pixel >> 8);
                byte B = (byte)(color_pixel);

                // Centring on 128 makes contrast push channels away from mid-grey; 128 itself
                // never changes.
                int Rgrfx = R - 128; // değerler -128 ile 128 olması lazım, grayscale, 0'ın solu renk koyu alıyor, 0'ın sağı renk açık alıyor
                int Ggrfx = G - 128;
                int Bgrfx = B - 128;

                // Example with 2.25: R 200 gives 72*73728 >> 15 = 162, plus 128 = 290, clamped to
                // 255.
                Rgrfx = (Rgrfx * contrast) >> 15; // bit shifting power of 2: n bit sağa kaydırmak 2^n'e bölmek demek
                Ggrfx = (Ggrfx * contrast) >> 15;
                Bgrfx = (Bgrfx * contrast) >> 15;

                Rgrfx = Rgrfx + 128;
                Ggrfx = Ggrfx + 128;
                Bgrfx = Bgrfx + 128;

                Color color = ColorBoundaries(A, Rgrfx, Ggrfx, Bgrfx); // renk formatlarını düzelt
                // Repacks ARGB into the same pixel array, so the input bitmap is changed in place.
                bmp.Pixels[i] = (color.A << 24) | (color.R << 16) | (color.G << 8) | (color.B);
            }

            return base.Apply(bmp);
        }

        /// <summary>
        /// Normalde contrastın Undo'sunu yapamazsınız çünkü ekrandaki bilgiden dolayı asla %50 greyscale bir camın Black&amp;White yapamazsınız,
        /// bu yüzden eski bitmap döndürülüyor.
        /// </summary>
        /// <param name="bmp"></param>
        /// <returns></returns>
        public override WriteableBitmap Undo(WriteableBitmap bmp) {
            return base.Undo(bmp);
        }

        public override string ToString() {
            return "Contrast";
        }
    }
}
