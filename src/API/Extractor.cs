using System.Threading.Tasks;
using Mosaik.Helpers;
using Mosaik.Schema;

namespace Mosaik.API
{
    /// <summary>The content extraction running on the user's desktop.</summary>
    public static class Extractor
    {
        public static Task<DesktopExtractorStatus?> GetDesktopExtractorStatus() => REQ.New("extractor", "desktop", "status").WithoutProgressBar().GetAsync<DesktopExtractorStatus?>();
    }
}
