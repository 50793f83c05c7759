// Stand-in for the Tesserae UI library: a CSS length (px, %, vh, vw, fr, auto); ToString gives the CSS text.
using System.Globalization;

namespace Tesserae
{
    public sealed class UnitSize
    {
        public enum Unit { Pixels, Percent, ViewportHeight, ViewportWidth, Fraction, Auto }

        public UnitSize(double size, Unit unit)
        {
            Size = size;
            Kind = unit;
        }

        public double Size { get; }
        public Unit Kind { get; }

        public static UnitSize Auto() => new UnitSize(0, Unit.Auto);
        public static UnitSize Fraction(double size) => new UnitSize(size, Unit.Fraction);

        public override string ToString()
        {
            var n = Size.ToString(CultureInfo.InvariantCulture);
            return Kind switch
            {
                Unit.Pixels => n + "px",
                Unit.Percent => n + "%",
                Unit.ViewportHeight => n + "vh",
                Unit.ViewportWidth => n + "vw",
                Unit.Fraction => n + "fr",
                _ => "auto",
            };
        }
    }
}
