/*
 * Holds the English labels of the sidebar entries as constants inside App, one per page or
 * section. Each value is both the English text and the key handed to T.t, so editing a value's
 * wording also changes the key looked up.
 */
namespace Mosaik
{
    public static partial class App
    {
        /// <summary>The translation keys of the sidebar labels, each its English text (T.t translates it).</summary>
        private static class t
        {
            /// <summary>
            /// Being const, each value is inlined at compile time into every place that uses it.
            /// </summary>
            public const string general = "General";
            public const string account = "Account";
            public const string themes = "Themes";
            public const string connected_apps = "Connected Apps";
            public const string available_apps = "Available Apps";
            public const string home = "Home";
            public const string ai_assistant = "AI Assistant";
            public const string ai_search = "AI Search";
            public const string calendar = "Calendar";
            public const string notes = "Notes";
            public const string clipboard = "Clipboard";
            public const string contacts = "Contacts";
            public const string storage = "Storage";
            public const string file_indexing_schedule = "File Indexing Schedule";
            public const string file_search = "File Search";
            public const string search = "Search";
            public const string languages = "Languages";
            public const string troubleshooting = "Troubleshooting";
            public const string about = "About";
            public const string return_to_app = "Return to App";
            public const string data = "Data";
            public const string nlp = "NLP";
            public const string allowed_apps = "Allowed Apps";
            public const string integrations = "Integrations";
            public const string tokens = "Tokens";
            public const string sso = "SSO";
            public const string endpoints = "Endpoints";
            /// <summary>
            /// Callers refer to these by constant name as it stands, so renaming one means updating
            /// each t reference in App.
            /// </summary>
            public const string customIndexes = "Custom Indexes";
        }
    }
}
