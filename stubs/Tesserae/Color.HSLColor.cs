// Stand-in for the Tesserae UI library: a colour as hue, saturation and luminosity, each on a 0-255 scale.
using System;

namespace Tesserae
{
    public class HSLColor
    {
        public HSLColor(double hue, double saturation, double luminosity, double alpha = 1)
        {
            Hue = hue; Saturation = saturation; Luminosity = luminosity; Alpha = alpha;
        }

        private double _hue, _saturation, _luminosity;
        public double Hue { get => _hue; set => _hue = Clamp(value); }
        public double Saturation { get => _saturation; set => _saturation = Clamp(value); }
        public double Luminosity { get => _luminosity; set => _luminosity = Clamp(value); }
        public double Alpha { get; }

        private static double Clamp(double v) => Math.Max(0, Math.Min(255, v));

        public static implicit operator HSLColor(Color c)
        {
            double r = c.R / 255.0, g = c.G / 255.0, b = c.B / 255.0;
            double max = Math.Max(r, Math.Max(g, b)), min = Math.Min(r, Math.Min(g, b));
            double h = 0, s = 0, l = (max + min) / 2;
            if (max != min)
            {
                var d = max - min;
                s = l > 0.5 ? d / (2 - max - min) : d / (max + min);
                if (max == r) h = (g - b) / d + (g < b ? 6 : 0);
                else if (max == g) h = (b - r) / d + 2;
                else h = (r - g) / d + 4;
                h /= 6;
            }
            return new HSLColor(h * 255, s * 255, l * 255, c.Alpha);
        }

        public Color ToColor()
        {
            double h = Hue / 255, s = Saturation / 255, l = Luminosity / 255;
            if (s == 0) return new Color(Color.ToByte(l * 255), Color.ToByte(l * 255), Color.ToByte(l * 255), Alpha);
            var q = l < 0.5 ? l * (1 + s) : l + s - l * s;
            var p = 2 * l - q;
            double Channel(double t)
            {
                if (t < 0) t += 1;
                if (t > 1) t -= 1;
                if (t < 1.0 / 6) return p + (q - p) * 6 * t;
                if (t < 0.5) return q;
                if (t < 2.0 / 3) return p + (q - p) * (2.0 / 3 - t) * 6;
                return p;
            }
            return new Color(Color.ToByte(Channel(h + 1.0 / 3) * 255), Color.ToByte(Channel(h) * 255), Color.ToByte(Channel(h - 1.0 / 3) * 255), Alpha);
        }

        public string ToHex() => ToColor().ToHex();
        public string ToRGBvar() => ToColor().ToRGBvar();
        public override string ToString() => ToHex();
    }
}
