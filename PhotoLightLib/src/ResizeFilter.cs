using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Effects;
using System.Windows.Media.Imaging;

namespace PhotoLightLib {
    public class ResizeFilter : Filter {

        // Boyutlandırma fonksiyonu. WriteableBitmap.Extensions kütüphanesindeki Resize fonksiyonu kullanılmıştır.
        public override WriteableBitmap Apply(WriteableBitmap bmp) {
            oldBitmap = bmp.Clone();
            // Width and height are truncated toward zero, so ratio 0.5 on 101x51 gives 50x25, and
            // a ratio small enough can give zero.
            bmp = bmp.Resize((int)(bmp.PixelWidth * Ratio), (int)(bmp.PixelHeight * Ratio), WriteableBitmapExtensions.Interpolation.Bilinear);
            return base.Apply(bmp);
        }

        // Normalde boyutlandırmanın Undo'sunu yapamazsınız, çünkü boyutlandırma, ekranda gözüken pixellerin çok az bir kısmını (boyut küçültmede) ya da zorla pixel yaratarak
        // (boyut büyültmede) yapıldığından ben kendi Undo methodu eklemedim.
        public override WriteableBitmap Undo(WriteableBitmap bmp) {
            return base.Undo(bmp);
        }

        public override string ToString() {
            return "Resize";
        }
    }
}
