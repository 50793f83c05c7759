using H5;
using static H5.Core.es5;

namespace Mosaik.FrontEnd.Helpers
{
    public static class RegExpHelper
    {
        /// <summary>
        /// The result of Symbol.matchAll is a lazy iterator, which is materialised into an array
        /// here.
        /// </summary>
        public static RegExpMatch[] MatchAll(this RegExp regExp, string text) => Script.Write<RegExpMatch[]>("{0}[Symbol.matchAll]({1}).toArray();", regExp, text);
        /// <summary>
        /// The result of Symbol.match is null when nothing matches, so an empty array is
        /// returned instead.
        /// </summary>
        public static string[] Match(this RegExp regExp, string text) => Script.Write<string[]>("({0}[Symbol.match]({1}) || []);", regExp, text);

        /// <summary>
        /// ObjectLiteral maps these members directly onto the plain JavaScript match object.
        /// </summary>
        [ObjectLiteral]
        public class RegExpMatch
        {
            /// <summary>
            /// Index 0 of the match object holds the full matched text.
            /// </summary>
            public string MatchedText => this["0"].As<string>();
            /// <summary>
            /// A member of the match object by its JavaScript name.
            /// </summary>
            public object this[string name] { get => Script.Get(this, name); set => Script.Set(this, name, value); }
            public object groups { get; set; }
            public int index { get; set; }
            public string input { get; set; }
        }

    }
}
