// Stand-in for the Tesserae UI library: text weights; ToFontWeight gives the CSS font-weight.
namespace Tesserae
{
    public enum TextWeight { Regular, SemiBold }

    public static class TextWeightExtensions
    {
        public static string ToFontWeight(this TextWeight weight) => weight == TextWeight.SemiBold ? "600" : "400";
    }
}
