/*
 * Holds a colour as three bytes and converts it to hue, saturation and value, which AutoFilter
 * reads per pixel to stretch V.
 */
using System;
using System.Linq;

namespace PhotoLightLib {
    public struct RGBSpace {

        private byte _r;
        public byte R {
            get {
                return _r;
            } set {
                _r = value;
            }
        }

        private byte _g;
        public byte G {
            get {
                return _g;
            } set {
                _g = value;
            }
        }

        private byte _b;
        public byte B {
            get {
                return _b;
            } set {
                _b = value;
            }
        }

        public HSVSpace ConvertToHSV() {
            double r, g, b;
            double h = 0;

            r = _r / 255.0;
            g = _g / 255.0;
            b = _b / 255.0;

            double s, v; // bunları R,G,B'den hesaplıyoruz
            double cMax = Math.Max(Math.Max(r, g), b);
            double cMin = Math.Min(Math.Min(r, g), b);

            double diff = cMax - cMin;
            // Greys have no hue and a zero spread, so H is set to 0 instead of dividing by it. On
            // ties the earlier branch wins: red before green before blue.
            if (cMax == cMin) {
                h = 0; // geri kalan if'ler 0'la bölme yapıyor
            } else if (cMax == r) {
                // Adding 360 before the modulo keeps hue positive: R 255, G 0, B 128 gives -30.1,
                // which is stored as 329.9.
                h = ((60 * ((g - b) / (diff))) + 360) % 360;
            } else if (cMax == g) {
                h = ((60 * ((b - r) / (diff))) + 120) % 360;
            } else if (cMax == b) {
                h = ((60 * ((r - g) / (diff))) + 240) % 360;
            }

            // Black gets S 0 instead of dividing by zero.
            if (cMax == 0) {
                s = 0;
            } else {
                s = (diff) / (cMax);
            }
            v = cMax;

            HSVSpace hsv = new HSVSpace();
            hsv.H = h;
            hsv.S = s;
            hsv.V = v;
            return hsv;
        }
    }
}
