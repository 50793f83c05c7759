// Stand-in for the Tesserae UI library: common checks for text inputs (the message, or null when valid).
namespace Tesserae
{
    public static class Validation
    {
        public static string NotEmpty(TextBox tb) => string.IsNullOrWhiteSpace(tb.Text) ? "This field is required" : null;
        public static string NotEmpty(TextArea ta) => string.IsNullOrWhiteSpace(ta.Text) ? "This field is required" : null;
        public static string NonZeroPositiveInteger(TextBox tb) => int.TryParse(tb.Text, out var v) && v > 0 ? null : "Please enter a positive number";
    }
}
