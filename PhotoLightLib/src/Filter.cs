using System;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Media.Effects;

namespace PhotoLightLib {
    /// <summary>
    /// Soyut IFilter sınıfı.
    /// </summary>
    public abstract class Filter : IFilter {

        /// <summary>
        /// The bitmap as it was before the last Apply, which Undo hands back; null until the first
        /// Apply.
        /// </summary>
        protected WriteableBitmap oldBitmap;
        /// <summary>
        /// Scale factor read only by ResizeFilter; 1 leaves the size unchanged.
        /// </summary>
        protected float ratio = 1;
        /// <summary>
        /// Static, so the count is shared by every filter instance and every subclass.
        /// </summary>
        protected static int numOfErrors = 0; // bu class'da kaç tane exception olduğunu yazıyoruz
        /// <summary>
        /// Used by brightness as a direct channel offset and by contrast as a percentage; other
        /// filters ignore it.
        /// </summary>
        protected int diff; // filterın hassaslık derecesi
        protected int[,] kernel; // 2D matrix

        /// <summary>
        /// Hassaslık yüzdesi Integer cinsinden.
        /// </summary>
        public int Diff {
            get {
                return diff;
            }
            set {
                diff = value;
            }
        }

        /// <summary>
        /// Oranlama değeri Float cinsinden.
        /// </summary>
        public float Ratio {
            get {
                return ratio;
            }
            set {
                ratio = value;
            }
        }

        /// <summary>
        /// Renk kanallarının 0-255 arasında olmasını sağlayan method
        /// </summary>
        /// <param name="alfa"></param>
        /// <param name="Red"></param>
        /// <param name="Green"></param>
        /// <param name="Blue"></param>
        /// <returns></returns>
        public virtual Color ColorBoundaries(byte alfa, int Red, int Green, int Blue) {
            // Clamps each channel into 0-255 before the byte cast, which would otherwise wrap, so
            // 300 would become 44.
            if (Red > 255) {
                Red = 255;
            }
            if (Green > 255) {
                Green = 255;
            }
            if (Blue > 255) {
                Blue = 255;
            }

            if (Red < 0) {
                Red = 0;
            }
            if (Green < 0) {
                Green = 0;
            }
            if (Blue < 0) {
                Blue = 0;
            }
            return Color.FromArgb(alfa, (byte)Red, (byte)Green, (byte)Blue);
        }

        /// <summary>
        /// Filter interface'inden gelen Apply methodu. Parametre olarak aldığı bitmapsource'a filtreleme uygulanmasını sağlar.
        /// </summary>
        /// <param name="bmp">Filtrelemek için kullanılan BitmapSource</param>
        /// <returns>Filtre uygulanmış BitmapSource</returns>
        public virtual WriteableBitmap Apply(WriteableBitmap bmp) {
            return bmp;
        }


        /// <summary>
        /// Filter interface'inden gelen Undo methodu. Parametre olarak aldığı bitmapın eski halini döndürür. 
        /// </summary>
        /// <param name="bmp">Eski halini istediğimiz BitmapSource</param>
        /// <returns>BitmapSource'un eski hali</returns>
        public virtual WriteableBitmap Undo(WriteableBitmap bmp) {
            try {
                if (oldBitmap != null) {
                    return oldBitmap;
                } else {
                    return null;
                }
            } catch (Exception) {
                numOfErrors++;
                return null;
            }
        }
    }
}
