/*
 * Lists, revokes and creates API tokens through the tokens routes; every create goes through
 * Create, which adds the purpose parameter and POSTs, answering the token text.
 */
using System.Threading.Tasks;
using Mosaik.Helpers;
using Mosaik.Schema;
using Tesserae;
using UID;

namespace Mosaik.API
{
    /// <summary>API tokens for libraries, endpoints and integrations. Each Create answers the new token's text (shown once).</summary>
    public static class Tokens
    {
        public static async Task<ReadOnlyArray<TokenSummary>> List() => new ReadOnlyArray<TokenSummary>(await REQ.New("tokens").GetAsync<TokenSummary[]>() ?? new TokenSummary[0]);
        public static Task Revoke(UID128 tokenUID) => REQ.New("tokens", tokenUID).DeleteAsync();

        /// <summary>
        /// With no req the route is tokens/kind; when a prebuilt req is passed, kind is not used
        /// and only purpose is added to it.
        /// </summary>
        private static Task<string> Create(string kind, string purpose, REQ req = null)
            => (req ?? REQ.New("tokens", kind)).WithParameter("purpose", purpose).PostAsync<string>();

        public static Task<string> CreateForLibrary(string purpose) => Create("library", purpose);
        public static Task<string> CreateForZapier(string purpose) => Create("zapier", purpose);
        /// <summary>
        /// A null endpointPath is sent as an empty path parameter.
        /// </summary>
        public static Task<string> CreateForCodeEndpoint(string purpose, string endpointPath) => Create("endpoint", purpose, REQ.New("tokens", "endpoint").WithParameter("path", endpointPath ?? ""));
        public static Task<string> CreateForUploadUploadForUser(string purpose, UID128 userUID) => Create("upload", purpose, REQ.New("tokens", "upload", userUID));
    }
}
