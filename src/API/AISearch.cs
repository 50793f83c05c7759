using System.Threading.Tasks;
using Mosaik.Helpers;

namespace Mosaik.API
{
    /// <summary>The workspace's AI search (vector search over the content) settings.</summary>
    public static class AISearch
    {
        public sealed class Settings
        {
            public bool Enabled { get; set; }
        }

        public static Task<Settings> GetSettings() => REQ.New("ai-search", "settings").GetAsync<Settings>();
        public static Task SetSettings(Settings settings) => REQ.New("ai-search", "settings").WithBody(settings).PostAsync();

        /// <summary>Saves changes to the settings one after another, each on the latest stored value.</summary>
        public static SettingSaver<Settings> SettingSaver() => new SettingSaver<Settings>(GetSettings, SetSettings);
    }
}
