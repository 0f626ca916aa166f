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
        /// Implementations ignore the argument and may return null.
        /// </summary>
        WriteableBitmap Undo(WriteableBitmap bmp);
    }
}
