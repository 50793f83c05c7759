// Stand-in for the Tesserae UI library: text alignment; ToTextAlign gives the CSS text-align.
namespace Tesserae
{
    public enum TextAlign { Left, Center }

    public static class TextAlignExtensions
    {
        public static string ToTextAlign(this TextAlign align) => align == TextAlign.Center ? "center" : "left";
    }
}
