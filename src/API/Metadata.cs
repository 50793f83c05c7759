using System;
using System.Threading.Tasks;
using Curiosity.Metadata.Models;
using Mosaik.Helpers;

namespace Mosaik.API
{
    /// <summary>Company names and logos by web domain, looked up by the workspace.</summary>
    public static class Metadata
    {
        public static string GetCompanyLogoUrl(string domain) => REQ.New("metadata", "company", (domain ?? "").Trim().ToLowerInvariant(), "logo").GetURL();

        /// <summary>The logo address for the domain of any URL (or bare host); null when no domain can be read from it.</summary>
        public static string GetCompanyLogoUrlSafe(string url)
        {
            if (string.IsNullOrWhiteSpace(url)) return null;
            var text = url.Trim();
            if (!text.Contains("://")) text = "http://" + text;
            if (!Uri.TryCreate(text, UriKind.Absolute, out var uri) || string.IsNullOrEmpty(uri.Host)) return null;
            var host = uri.Host.StartsWith("www.", StringComparison.OrdinalIgnoreCase) ? uri.Host.Substring(4) : uri.Host;
            return GetCompanyLogoUrl(host);
        }

        public static Tesserae.Image GetCompanyLogo(string domain) => Tesserae.UI.Image(GetCompanyLogoUrl(domain));

        /// <summary>What the workspace knows of the company with this domain; null when nothing.</summary>
        public static async Task<Company> GetCompany(string domain, bool fromDesktop = false)
        {
            try { return await REQ.New("metadata", "company", (domain ?? "").Trim().ToLowerInvariant()).WithParameter("desktop", fromDesktop).WithoutProgressBar().GetAsync<Company>(); }
            catch (REQ.NotFoundException) { return null; }
        }

        public static async Task<string> GetCompanyNameAsync(string domain) => (await GetCompany(domain))?.name;
    }
}
