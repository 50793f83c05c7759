using Tesserae;

namespace Mosaik
{
    public static partial class App
    {
        public static partial class Sidebar
        {
            /// <summary>The what's-new pop-out that follows a newly loaded changelog version.</summary>
            internal static class UpdateModal
            {
                private static string _shownForVersion;

                /// <summary>Shows the changelog once per version; forced, it shows again even for a version already shown.</summary>
                public static void ShowPopout(bool forceReload = false)
                {
                    var version = _cachedChangeLog?.Version;
                    if (!forceReload && version != null && version == _shownForVersion) return;
                    _shownForVersion = version;
                    ShowWhatsNew().FireAndForget();
                }
            }
        }
    }
}
