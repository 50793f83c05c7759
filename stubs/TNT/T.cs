// Stand-in for the TNT translation library: there are no translation tables here, so text passes
// through unchanged, with its format arguments put in. T.far names a few icons as the about page does.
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

        /// <summary>Icons by their regular-weight names, as the about page gives them (T.far.door_open).</summary>
#pragma warning disable CS8981 // the lower-case name is the one the caller gives
        public static class far
        {
            public const Tesserae.UIcons shield_check = Tesserae.UIcons.ShieldCheck, door_open = Tesserae.UIcons.Leave, hard_drive = Tesserae.UIcons.Disk,
                layer_group = Tesserae.UIcons.Layers, pause = Tesserae.UIcons.Pause;
        }
#pragma warning restore CS8981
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


