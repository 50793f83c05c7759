namespace Mosaik.Helpers
{
    public static class ShrinkTextExtensions
    {
        /// <summary>Text longer than maxLength keeps its start and its last keepEnd characters, joined by an ellipsis.</summary>
        public static string ShrinkText(this string text, int maxLength, int keepEnd)
        {
            if (string.IsNullOrEmpty(text) || text.Length <= maxLength) return text;
            if (keepEnd >= maxLength) keepEnd = maxLength / 2;
            var keepStart = System.Math.Max(0, maxLength - keepEnd - 1);
            return text.Substring(0, keepStart) + "…" + text.Substring(text.Length - keepEnd);
        }
    }
}
