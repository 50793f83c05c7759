/*
 * Reads and saves interface settings and admin options, and fetches or dismisses user tips, each
 * as one request under the ui routes.
 */
using System.Threading.Tasks;
using Mosaik.Helpers;
using Mosaik.Schema;

namespace Mosaik.API
{
    /// <summary>The workspace's interface settings, its admin options and the user's tips.</summary>
    public static class UI
    {
        public static Task<FrontEndSettings> GetSettings() => REQ.New("ui", "settings").GetAsync<FrontEndSettings>();
        public static Task<SettingsHolder> GetOptions() => REQ.New("ui", "options").GetAsync<SettingsHolder>();
        public static Task SaveOptions(SettingsHolder options) => REQ.New("ui", "options").WithBody(options).PostAsync();

        /// <summary>
        /// A null answer becomes an empty array, so callers can always iterate the tips.
        /// </summary>
        public static async Task<UserTips[]> GetUserTipsToDisplay() => await REQ.New("ui", "tips").WithoutProgressBar().GetAsync<UserTips[]>() ?? new UserTips[0];
        /// <summary>
        /// The tip's ToString text is the last path segment.
        /// </summary>
        public static Task MarkUserTipAsViewed(UserTips tip) => REQ.New("ui", "tips", tip.ToString()).WithoutProgressBar().PostAsync();
    }
}
