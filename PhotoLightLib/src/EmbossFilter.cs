/*
 * Embosses the picture by convolving it with a fixed 3x3 kernel, after keeping a copy for Undo;
 * ToString names it Edge.
 */
using System.Windows.Media.Imaging;
using System.Windows.Controls;
using System.Windows.Media.Effects;
using System.Windows;

namespace PhotoLightLib {
    public class EmbossFilter : Filter {
        public override WriteableBitmap Apply(WriteableBitmap bmp) {
            oldBitmap = bmp.Clone();
            // The weights sum to 1, so even areas keep their colour while changes along the
            // diagonal turn light on one side and dark on the other.
            kernel = new int[,] {
                { -2, -1,  0 },
                { -1,  1,  1 },
                {  0,  1,  2 }
            };

            bmp = bmp.Convolute(kernel); // kernel methodu kullanılarak bitmap üzerinde işlem gerçekleştiriliyor.

            return base.Apply(bmp);
        }

        /// <summary>
        /// Normalde Edge/Emboss'un Undo'sunu yapamazsınız.
        /// </summary>
        /// <param name="bmp"></param>
        /// <returns></returns>
        public override WriteableBitmap Undo(WriteableBitmap bmp) {
            return base.Undo(bmp);
        }

        public override string ToString() {
            return "Edge";
        }
    }
}
