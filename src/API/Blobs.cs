using System.Runtime.InteropServices.JavaScript;
using System.Threading.Tasks;
using H5;
using Mosaik.Helpers;
using UID;
using static H5.Core.dom;

namespace Mosaik.API
{
    /// <summary>Stored binary contents (images of clipboard entries, saved web pages ...).</summary>
    public static partial class Blobs
    {
        private static bool _installed;

        [JSImport("globalThis.mskFetchBlob")]
        private static partial Task<JSObject> FetchBlob(string url, string token);

        /// <summary>The blob as a browser Blob (its type is the content type).</summary>
        public static Task<Blob> GetAsync(UID128 uid) => FetchAsync(REQ.New("blob", "get", uid));

        /// <summary>Fetches the request's answer as a browser Blob, with the user's token.</summary>
        internal static async Task<Blob> FetchAsync(REQ req)
        {
            if (!_installed)
            {
                Script.Write("globalThis.mskFetchBlob = (url, token) => fetch(url, { headers: token ? { Authorization: 'Bearer ' + token } : {} }).then(r => { if (!r.ok) throw new Error('GET ' + url + ' failed with ' + r.status); return r.blob(); });");
                _installed = true;
            }
            var js = await FetchBlob(req.GetURL(), CurrentUser.AuthToken ?? "");
            return JSWrapper.Wrap<Blob>(js);
        }

        public static Task<string> GetStringAsync(UID128 uid) => REQ.New("blob", "get", uid).GetAsync();
    }
}
