using System.Threading.Tasks;
using Mosaik.Helpers;

namespace Mosaik.Schema
{
    /// <summary>One version of the changelog and the entries it presents.</summary>
    public class WebsiteChangelog
    {
        /// <summary>Prefix of the changelog's address; empty, so it is read from this app's own server.</summary>
        public const string MINIMUM_BACKEND_VERSION = "";

        public string Version { get; set; }
        public WebsiteChangelogEntry[] Present { get; set; } = new WebsiteChangelogEntry[0];

        /// <summary>Reads the changelog of a version from the server (GET changelog/{version}).</summary>
        public static async Task<WebsiteChangelog> Load(string version)
        {
            var changelog = await REQ.New("changelog", version).GetAsync<WebsiteChangelog>() ?? new WebsiteChangelog();
            changelog.Version ??= version;
            changelog.Present ??= new WebsiteChangelogEntry[0];
            return changelog;
        }
    }
}
