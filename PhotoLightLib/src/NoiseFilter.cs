using System.Windows.Media.Effects;
using System.Windows.Media.Imaging;
using System.Windows;
using System.Windows.Controls;

namespace PhotoLightLib {
    /// <summary>
    /// Noise Effect Filtreleme.
    /// </summary>
    public class NoiseFilter : Filter {
        public override WriteableBitmap Apply(WriteableBitmap bmp) {
            oldBitmap = bmp.Clone();
            // All-ones 3x3 kernel averages each pixel with its eight neighbours, which smooths the
            // picture rather than adding noise.
            kernel = new int[,] {
                { 1,  1, 1 }, // tüm pixelin average'i
                { 1,  1, 1 },
                { 1,  1, 1 }
            };

            // Convolute returns a new bitmap; the input bitmap stays as it was.
            bmp = bmp.Convolute(kernel); // kernel methodu kullanılarak bitmap üzerinde işlem gerçekleştiriliyor.

            return base.Apply(bmp);
        }

        /// <summary>
        /// Normalde noisenin Undo'sunu yapamazsınız, bu yüzden eski bitmap döndürülüyor.
        /// </summary>
        /// <param name="bmp"></param>
        /// <returns></returns>
        public override WriteableBitmap Undo(WriteableBitmap bmp) {
            return base.Undo(bmp);
        }

        public override string ToString() {
            return "Noise";
        }
    }
}
