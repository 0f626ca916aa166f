/*
 * Turns the picture 90 degrees through WriteableBitmapEx's Rotate, keeping an unrotated copy that
 * Undo returns.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Effects;
using System.Windows.Media.Imaging;

namespace PhotoLightLib {
    public class RotateFilter : Filter {

        public override WriteableBitmap Apply(WriteableBitmap bmp) {
            oldBitmap = bmp.Clone();
            // Width and height swap, so a 200 by 100 image comes back as 100 by 200.
            bmp = bmp.Rotate(90);
            return base.Apply(bmp);
        }

        public override WriteableBitmap Undo(WriteableBitmap bmp) {
            return base.Undo(bmp);
        }

        public override string ToString() {
            return "Rotate";
        }

    }
}
