using System.Windows.Media.Effects;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Media.Imaging;

namespace PhotoLightLib {
    /// <summary>
    /// Gaussian Blur
    /// </summary>
    public class BlurFilter : Filter {
        public override WriteableBitmap Apply(WriteableBitmap bmp) { // WriteableBitmapEx kütüphanesindeki gaussian blur kernelini kullanıyor
            oldBitmap = bmp.Clone();
            // Uses the library's 5x5 Gaussian kernel and returns a new bitmap.
            bmp = bmp.Convolute(WriteableBitmapExtensions.KernelGaussianBlur5x5);
            return base.Apply(bmp);
        }

        /// <summary>
        /// Normalde Blur'un undo'sunu yapamazsınız, bunun iki tane algoritması var: 
        /// Hızlı-Low Quality
        /// Yavaş-High Quality
        /// 
        /// Bu yüzden eski bitmap döndürülüyor.
        /// </summary>
        /// <param name="bmp"></param>
        /// <returns></returns>
        public override WriteableBitmap Undo(WriteableBitmap bmp) {
            return base.Undo(bmp);
        }

        public override string ToString() {
            return "Blur";
        }
    }
}
