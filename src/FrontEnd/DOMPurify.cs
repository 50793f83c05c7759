using System.Threading.Tasks;
using H5;
using Mosaik.Helpers;

namespace Mosaik.FrontEnd
{
    /// <summary>Binding of the DOMPurify library (npm dompurify, global <c>DOMPurify</c>): HTML made safe to insert into the page.</summary>
    public static class DOMPurify
    {
        public static async Task<string> Sanitize(string html)
        {
            if (string.IsNullOrEmpty(html)) return html ?? "";
            await ExternalLibraries.LoadPurify();
            return Script.Write<string>("DOMPurify.sanitize({0})", html);
        }
    }
}
