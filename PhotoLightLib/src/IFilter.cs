using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.Windows.Media.Effects;

namespace PhotoLightLib {
    /// <summary>
    /// Photo Light Görüntü Manipülatif Filtre Methodlarını İçeren Interface.
    /// </summary>
    public interface IFilter {
        WriteableBitmap Apply(WriteableBitmap bmp);
        /// <summary>
        /// Gives back the bitmap as it was before the last Apply, or null before any; the argument
        /// is not used.
        /// </summary>
        WriteableBitmap Undo(WriteableBitmap bmp);
    }
}
