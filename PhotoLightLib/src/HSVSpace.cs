/*
 * Holds a colour as hue in degrees, with saturation and value as fractions of 1, and turns it back
 * into byte RGB. AutoFilter changes V on values from RGBSpace.ConvertToHSV and converts them back
 * through ConvertToRGB.
 */
using System;

namespace PhotoLightLib {
    public struct HSVSpace {

        private double _h;
        public double H {
            get {
                return _h;
            } set {
                _h = value;
            }
        }

        private double _s;
        public double S {
            get {
                return _s;
            } set {
                _s = value;
            }
        }

        private double _v;
        public double V {
            get {
                return _v;
            } set {
                _v = value;
            }
        }

        //maalesef matrix'in manipule edilebilir bir 
        //struct type'ı olmadığından burada tekrar RGB'ye dönüştürüyorum.
        public RGBSpace ConvertToRGB() {

            // H is split into six 60-degree sectors. For example, H 90 gives hi 1.5, sector 1 and
            // fraction 0.5; with S and V at 1, p is 0 and q and t are 0.5, so the result is R 128,
            // G 255, B 0.
            double hi = _h / 60.0;
            double f = Math.Floor(hi);
            int i = ((int)f) % 6;
            double tempf = hi - f;
            double p = _v * (1 - _s);
            double q = _v * (1 - tempf * _s);
            double t = _v * (1 - (1 - tempf) * _s);

            double rTemp = 0, gTemp = 0, bTemp = 0;

            if (i == 0) {
                rTemp = _v;
                gTemp = t;
                bTemp = p;
            } else if (i == 1) {
                rTemp = q;
                gTemp = _v;
                bTemp = p;
            } else if (i == 2) {
                rTemp = p;
                gTemp = _v;
                bTemp = t;
            } else if (i == 3) {
                rTemp = p;
                gTemp = q;
                bTemp = _v;
            } else if (i == 4) {
                rTemp = t;
                gTemp = p;
                bTemp = _v;
            } else if (i == 5) {
                rTemp = _v;
                gTemp = p;
                bTemp = q;
            }

            RGBSpace rgb = new RGBSpace();
            // Convert.ToByte rounds to nearest with halves going to even, so 127.5 becomes 128. It
            // throws on results outside 0-255, so S and V must stay within 0-1.
            rgb.R = Convert.ToByte(rTemp * 255);
            rgb.G = Convert.ToByte(gTemp * 255);
            rgb.B = Convert.ToByte(bTemp * 255);
            return rgb;
        }
    }
}
