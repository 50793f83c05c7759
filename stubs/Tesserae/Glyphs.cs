// Stand-in for the Tesserae UI library: named glyphs, as the interface icons they show.
namespace Tesserae
{
    public static class Glyphs
    {
        public static class Generic
        {
            public const UIcons remove = UIcons.CrossSmall;
            public const UIcons check = UIcons.Check;
        }
    }
}
