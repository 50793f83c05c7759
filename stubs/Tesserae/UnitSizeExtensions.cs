// Stand-in for the Tesserae UI library: 12.px(), 50.percent(), 100.vh(), 100.vw(), 1.fr(), and px(12).
namespace Tesserae
{
    public static class UnitSizeExtensions
    {
        // px(12) as a plain function, for code that imports this class with `using static`.
        public static UnitSize px(long size) => new UnitSize(size, UnitSize.Unit.Pixels);

        public static UnitSize px(this int size) => new UnitSize(size, UnitSize.Unit.Pixels);
        public static UnitSize px(this double size) => new UnitSize(size, UnitSize.Unit.Pixels);
        public static UnitSize px(this float size) => new UnitSize(size, UnitSize.Unit.Pixels);
        public static UnitSize percent(this int size) => new UnitSize(size, UnitSize.Unit.Percent);
        public static UnitSize percent(this double size) => new UnitSize(size, UnitSize.Unit.Percent);
        public static UnitSize percent(this float size) => new UnitSize(size, UnitSize.Unit.Percent);
        public static UnitSize vh(this int size) => new UnitSize(size, UnitSize.Unit.ViewportHeight);
        public static UnitSize vh(this double size) => new UnitSize(size, UnitSize.Unit.ViewportHeight);
        public static UnitSize vh(this float size) => new UnitSize(size, UnitSize.Unit.ViewportHeight);
        public static UnitSize vw(this int size) => new UnitSize(size, UnitSize.Unit.ViewportWidth);
        public static UnitSize vw(this double size) => new UnitSize(size, UnitSize.Unit.ViewportWidth);
        public static UnitSize vw(this float size) => new UnitSize(size, UnitSize.Unit.ViewportWidth);
        public static UnitSize fr(this int size) => new UnitSize(size, UnitSize.Unit.Fraction);
        public static UnitSize fr(this double size) => new UnitSize(size, UnitSize.Unit.Fraction);
        public static UnitSize fr(this float size) => new UnitSize(size, UnitSize.Unit.Fraction);
    }
}
