using System.Text;

namespace Mosaik.Helpers
{
    public static class StringBuilderExt
    {
        /// <summary>Each word starting with a capital letter, the rest lower case: "this week" gives "This Week".</summary>
        public static string ToTitleCase(this string text)
        {
            if (string.IsNullOrEmpty(text)) return text;
            var sb = new StringBuilder(text.Length);
            var startOfWord = true;
            foreach (var c in text)
            {
                sb.Append(startOfWord ? char.ToUpperInvariant(c) : char.ToLowerInvariant(c));
                startOfWord = char.IsWhiteSpace(c) || c == '-';
            }
            return sb.ToString();
        }
    }
}
