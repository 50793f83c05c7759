using System.Linq;
using System.Threading.Tasks;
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

                /// <summary>Shows the changelog once per version when an entry is newer than the last one the user saw; forced, it shows again even for a version already shown.</summary>
                public static void ShowPopout(bool forceReload = false)
                {
                    var version = _cachedChangeLog?.Version;
                    if (!forceReload && version != null && version == _shownForVersion) return;
                    _shownForVersion = version;
                    ShowIfUnseen().FireAndForget();
                }

                private static async Task ShowIfUnseen()
                {
                    var lastSeen = (await API.User.GetPreferences()).LastSeenChangelog;
                    if (_cachedChangeLog.Present.Any(e => lastSeen is null || e.Date > lastSeen)) await ShowWhatsNew();
                }
            }
        }
    }
}
