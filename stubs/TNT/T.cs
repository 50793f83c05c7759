// Stand-in for the TNT translation library: there are no translation tables here, so text passes
// through unchanged, with its format arguments put in.
using System.Threading.Tasks;

namespace TNT
{
    public static class T
    {
        public static string t(this string text) => text;
        public static string t(string text, params object[] args) => args is null || args.Length == 0 ? text : string.Format(text, args);
        /// <summary>An interpolated text: its format is the text to translate, then the values are put in.</summary>
        public static string t(System.FormattableString text) => string.Format(text.Format, text.GetArguments());
        public static string tFormat(this string text, params object[] args) => t(text, args);
        public static string tf(this string text, params object[] args) => t(text, args);
    }

    public static class Terms { }

    public static class Translation
    {
        public static object CurrentLanguage { get; private set; }
        public static Task SetLanguage(object language)
        {
            CurrentLanguage = language;
            return Task.CompletedTask;
        }
    }
}


