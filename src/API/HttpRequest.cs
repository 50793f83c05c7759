/*
 * Sends a JSON POST to any URL with a client of its own, without the workspace token or REQ's
 * error handling, and answers the status and body text.
 */
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace Mosaik.API
{
    /// <summary>A plain request to any address (not the workspace server): no token, JSON body, the answer kept as text.</summary>
    public static class HttpRequest
    {
        public sealed class Response
        {
            private readonly string _text;
            public Response(int status, string text) { Status = status; _text = text; }
            public int Status { get; }
            public string Text() => _text;
        }

        /// <summary>
        /// One client shared by every call.
        /// </summary>
        private static readonly HttpClient _http = new HttpClient();

        public static async Task<Response> Post(string url, object body)
        {
            using var content = new StringContent(Json.Stringify(body), Encoding.UTF8, "application/json");
            using var resp = await _http.PostAsync(url, content);
            // The body is read even for error statuses, so it can go into the exception.
            var text = await resp.Content.ReadAsStringAsync();
            // Any non-success status throws, carrying the status and body; only successful answers
            // become a Response.
            if (!resp.IsSuccessStatusCode) throw new HttpRequestException($"POST {url} failed with {(int)resp.StatusCode}: {text}", null, resp.StatusCode);
            return new Response((int)resp.StatusCode, text);
        }
    }
}
