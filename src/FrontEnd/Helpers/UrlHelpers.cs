using Mosaik.Helpers;

namespace Mosaik.FrontEnd.Helpers
{
    public static class UrlHelpers
    {
        /// <summary>The address files (e.g. the changelog index and its versions) are downloaded from: the workspace server.</summary>
        public static string fileDownload => (REQ.ServerURL ?? "").TrimEnd('/');
    }
}
