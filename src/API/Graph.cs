using System.Threading.Tasks;
using Mosaik.Helpers;

namespace Mosaik.API
{
    /// <summary>The workspace as a whole.</summary>
    public static class Graph
    {
        /// <summary>Lets the server relay what the workspace collected meanwhile (progress comes as RelayProgress on the socket).</summary>
        public static Task Relay() => REQ.New("graph", "relay").WithoutProgressBar().PostAsync();
        public static Task<string> GetRequestAccessUrl() => REQ.New("graph", "request-access-url").WithoutAutoLogin().WithoutBearerToken().GetAsync<string>();
        public static Task<bool> IsEncrypted() => REQ.New("graph", "encrypted").GetAsync<bool>();
        public sealed class LicenseInfo
        {
            public string PackageName { get; set; }
            public string Description { get; set; }
            public string PackageUrl { get; set; }
            public string LicenseUrl { get; set; }
            public string LicenseType { get; set; }
        }

        /// <summary>The licences of the software the workspace uses.</summary>
        public static async Task<LicenseInfo[]> GetLicenses() => await REQ.New("graph", "licenses").GetAsync<LicenseInfo[]>() ?? new LicenseInfo[0];
    }
}
