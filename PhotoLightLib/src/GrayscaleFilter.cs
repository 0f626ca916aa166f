using System.Windows.Media.Effects;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;

namespace PhotoLightLib {
    /// <summary>
    /// Soyut Filter classından Türetilmiş Grayscale Filtresi.
    /// </summary>
    public class GrayscaleFilter : Filter {
        /// <summary>
        /// Changes the pixels in place and keeps alpha.
        /// </summary>
        public override WriteableBitmap Apply(WriteableBitmap bmp) {
            oldBitmap = bmp.Clone();
            // Grayscale renk formatı = 30% red + 59% green + 11% blue'dur
            for (int i = 0; i < bmp.Pixels.Length; i++) { // pixelleri bul
                int color_pixel = bmp.Pixels[i];

                byte A = (byte)(color_pixel >> 24);  // ARGB formatında olduğunu hatırlarsak, en soldaki en başta geliyor yani sayının len'i
                byte R = (byte)(color_pixel >> 16); // shift kaç bit sağa kaydırılacağının miktarını yazıyor, en soldaki normalde len 8 ise,
                byte G = (byte)(color_pixel >> 8); // 24 bit kaydırıyor o zaman en soldaki byte kalıyor.
                byte B = (byte)(color_pixel);

                // Weights add to 1.0, so white stays 255; the result is truncated, so
                // 0.3*255+0.59*128+0.11*0 = 152.0 becomes 152.
                byte avg = (byte)((R * 0.3) + (G * 0.59) + (B * 0.11)); // pixelin ağırlıklı average'ini al

                // The same grey value goes into all three colour channels.
                bmp.Pixels[i] = (A << 24) | (avg << 16) | (avg << 8) | (avg); // daha sonra A,' yı hariç o avg'leri al boru hatlarından geçirir gibi, mesela aldığını kaydırıp 24 kaydırıyorsa tekrar
            } // en sola en soldaki bite konuyor, R deki avg'i de şöyle 16 bit sola kaydırınca bu sefer onda before kalan 8 bit 
            // o 8 bitlik yeri boşalt kalan 8 bit sığıyor o gidiyor ekran değişiyor.

            return base.Apply(bmp);
        }

        /// <summary>
        /// Normalde grayscale filtresini Undo edemezsiniz, bu yüzden eski bitmap döndürülüyor.
        /// </summary>
        /// <param name="bmp"></param>
        /// <returns></returns>
        public override WriteableBitmap Undo(WriteableBitmap bmp) {
            return base.Undo(bmp);
        }

        public override string ToString() {
            return "Grayscale";
        }
    }
}
