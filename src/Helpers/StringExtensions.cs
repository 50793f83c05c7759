using System.Text;

namespace Mosaik
{
    public static class StringExtensions
    {
        /// <summary>"NodeType" becomes "Node Type": a space before each capital that follows a lower-case letter or digit, or that starts a word after an acronym ("HTMLPage" -> "HTML Page").</summary>
        public static string InsertSpaceBeforeUpperCase(this string text)
        {
            if (string.IsNullOrEmpty(text)) return text;
            var sb = new StringBuilder(text.Length + 8);
            for (int i = 0; i < text.Length; i++)
            {
                var c = text[i];
                if (i > 0 && char.IsUpper(c))
                {
                    var prev = text[i - 1];
                    var nextIsLower = i + 1 < text.Length && char.IsLower(text[i + 1]);
                    if (char.IsLower(prev) || char.IsDigit(prev) || (char.IsUpper(prev) && nextIsLower)) sb.Append(' ');
                }
                sb.Append(c);
            }
            return sb.ToString();
        }
    }
}
