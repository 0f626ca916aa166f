using System.Windows.Controls;
using System.Windows.Media.Effects;
using System.Windows;
using System.Windows.Media.Imaging;

namespace PhotoLightLib {
    public class SharpenFilter : Filter {
        public override WriteableBitmap Apply(WriteableBitmap bmp) {
            oldBitmap = bmp.Clone();
            // Weights sum to 299-4-32-84 = 179, so a flat area keeps its value when the kernel is
            // divided by that sum.
            kernel = new int[,] {
                {  0,  0, -1,  0,  0 },
                {  0, -8, -21, -8,  0 },
                { -1, -21,  299, -21, -1 },
                {  0, -8, -21, -8,  0 },
                {  0,  0, -1,  0,  0 }
            };

            bmp = bmp.Convolute(kernel); // kernel methodu kullanılarak bitmap üzerinde işlem gerçekleştiriliyor.

            return base.Apply(bmp);
        }

        /// <summary>
        /// Normalde sharpening effectini Undo edemezsiniz, çünkü sharpen ekranda gözüken informationları değiştiriyor,
        /// o yüzden eski bitmap döndürülüyor.
        /// </summary>
        /// <param name="bmp"></param>
        /// <returns></returns>
        public override WriteableBitmap Undo(WriteableBitmap bmp) {
            return base.Undo(bmp);
        }

        public override string ToString() {
            return "Sharpen";
        }
    }
}
