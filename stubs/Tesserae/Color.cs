// Stand-in for the Tesserae UI library: an RGBA colour parsed from CSS text, and CSS variable lookup.
using System;
using System.Globalization;
using static H5.Core.dom;

namespace Tesserae
{
    public class Color
    {
        public Color(byte r, byte g, byte b, double alpha = 1)
        {
            R = r; G = g; B = b; Alpha = alpha;
        }

        public byte R { get; }
        public byte G { get; }
        public byte B { get; }
        public double Alpha { get; }

        public static Color FromArgb(byte r, byte g, byte b) => new Color(r, g, b);

        // Reads "#rgb", "#rrggbb", "#rrggbbaa", "rgb(r, g, b)", "rgba(r, g, b, a)", "hsl(h, s%, l%)" and a few names.
        public static Color FromString(string text)
        {
            if (string.IsNullOrWhiteSpace(text)) throw new ArgumentException("Empty colour");
            var s = text.Trim().ToLowerInvariant();
            switch (s)
            {
                case "black": return new Color(0, 0, 0);
                case "white": return new Color(255, 255, 255);
                case "red": return new Color(255, 0, 0);
                case "green": return new Color(0, 128, 0);
                case "blue": return new Color(0, 0, 255);
                case "transparent": return new Color(0, 0, 0, 0);
            }
            if (s.StartsWith("#"))
            {
                var hex = s.Substring(1);
                if (hex.Length == 3 || hex.Length == 4)
                {
                    var expanded = "";
                    foreach (var c in hex) expanded += new string(c, 2);
                    hex = expanded;
                }
                if (hex.Length != 6 && hex.Length != 8) throw new FormatException("Invalid colour: " + text);
                byte H(int i) => byte.Parse(hex.Substring(i, 2), NumberStyles.HexNumber);
                return new Color(H(0), H(2), H(4), hex.Length == 8 ? H(6) / 255.0 : 1);
            }
            var open = s.IndexOf('(');
            if (open > 0 && s.EndsWith(")"))
            {
                var fn = s.Substring(0, open).Trim();
                var args = s.Substring(open + 1, s.Length - open - 2).Replace("/", " ").Split(new[] { ',', ' ' }, StringSplitOptions.RemoveEmptyEntries);
                double N(int i, double scale) => args[i].EndsWith("%") ? double.Parse(args[i].TrimEnd('%'), CultureInfo.InvariantCulture) / 100 * scale : double.Parse(args[i], CultureInfo.InvariantCulture);
                var alpha = args.Length > 3 ? N(3, 1) : 1;
                if (fn == "rgb" || fn == "rgba")
                    return new Color(ToByte(N(0, 255)), ToByte(N(1, 255)), ToByte(N(2, 255)), alpha);
                if (fn == "hsl" || fn == "hsla")
                {
                    var hsl = new HSLColor(N(0, 360) / 360 * 255, N(1, 255), N(2, 255), alpha);
                    return hsl.ToColor();
                }
            }
            throw new FormatException("Invalid colour: " + text);
        }

        internal static byte ToByte(double v) => (byte)Math.Max(0, Math.Min(255, Math.Round(v)));

        // The computed value of a CSS variable on the page, given as "var(--name)" or "--name".
        public static string EvalVar(string variable)
        {
            var name = variable.Trim();
            if (name.StartsWith("var(") && name.EndsWith(")")) name = name.Substring(4, name.Length - 5).Split(',')[0].Trim();
            return (window.getComputedStyle(document.documentElement).getPropertyValue(name) ?? "").Trim();
        }

        public string ToHex() => Alpha >= 1 ? $"#{R:x2}{G:x2}{B:x2}" : $"#{R:x2}{G:x2}{B:x2}{ToByte(Alpha * 255):x2}";

        // Bare "r, g, b", for CSS such as rgba(var(--x), 0.5).
        public string ToRGBvar() => $"{R}, {G}, {B}";

        public override string ToString() => ToHex();
    }
}
