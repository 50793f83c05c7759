/*
 * Builds and sends every request to the workspace server through a fluent builder: New collects
 * path parts, the With and Without calls set parameters, body, file, headers and flags, and a Get,
 * Post, Put or Delete method sends it. SendAsync restores a stored sign-in when needed, attaches
 * the bearer token, sends a JSON body or the blob as multipart form data, and keeps a shared
 * pending count that drives a thin progress bar. Successful answers come back as text, or through
 * Json.Parse; error statuses become typed exceptions, with 401 also calling TriggerLogin and
 * unreachable or gateway errors calling TriggerCheckIfServerIsReady.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Runtime.InteropServices.JavaScript;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using H5;
using Mosaik.API;
using static H5.Core.dom;
using Newtonsoft.Json;

namespace Mosaik.Helpers
{
    /// <summary>
    /// One request to the workspace server: URL = ServerURL + "/" + the parts (each URI-encoded) joined by "/", plus query
    /// parameters, an optional JSON body or file, and the signed-in user's bearer token. Error statuses become exceptions.
    /// </summary>
    public sealed partial class REQ
    {
        /// <summary>
        /// SendAsync throws these for 404, 403 (unless ForbidMeansUnauthorized), 400, 409 and 429,
        /// with the answer body as message.
        /// </summary>
        public sealed class NotFoundException : Exception { public NotFoundException(string message) : base(message) { } }
        public sealed class ForbiddenAccessException : Exception { public ForbiddenAccessException(string message) : base(message) { } }
        public sealed class BadRequestException : Exception { public BadRequestException(string message) : base(message) { } }
        public sealed class ConflictException : Exception { public ConflictException(string message) : base(message) { } }
        public sealed class TooManyRequestsReceivedException : Exception { public TooManyRequestsReceivedException(string message) : base(message) { } }

        /// <summary>
        /// One client shared by all requests.
        /// </summary>
        private static readonly HttpClient _http = new HttpClient();
        /// <summary>
        /// Requests currently showing the progress bar; only SetProgress changes it.
        /// </summary>
        private static int _pending;

        /// <summary>
        /// Read on every send; a null value gives URLs that start with a slash.
        /// </summary>
        public static string ServerURL { get; set; }
        /// <summary>
        /// Called on 401, or on 403 with ForbidMeansUnauthorized, unless WithoutAutoLogin was used;
        /// null is allowed.
        /// </summary>
        public static Action TriggerLogin { get; set; }
        /// <summary>
        /// Called when the server cannot be reached or answers 502, 503 or 504, unless
        /// DoNotTriggerCheckServer was used.
        /// </summary>
        public static Action TriggerCheckIfServerIsReady { get; set; }
        /// <summary>
        /// When true no request touches the progress bar, whatever WithoutProgressBar says.
        /// </summary>
        public static bool DisableAllProgressBars { get; set; }

        /// <summary>The request most recently sent; Abort cancels it.</summary>
        public static REQ Request { get; private set; }

        private readonly List<string> _parts;
        /// <summary>
        /// A list, not a dictionary: the same key may be added twice, and parameters keep their
        /// order in the URL.
        /// </summary>
        private readonly List<(string key, string value)> _parameters = new List<(string, string)>();
        /// <summary>
        /// A later value for the same header replaces the earlier one.
        /// </summary>
        private readonly Dictionary<string, string> _headers = new Dictionary<string, string>();
        private object _body;
        /// <summary>
        /// Tracked apart from _body, so WithBody(null) still sends a JSON null body.
        /// </summary>
        private bool _hasBody;
        private Blob _blob;
        private string _blobName;
        private Action<float> _onSentBytes;
        /// <summary>
        /// By default auto-login, bearer token, progress bar and server check are on; 403 mapping
        /// and no-cache are off.
        /// </summary>
        private bool _autoLogin = true, _bearer = true, _forbidMeansUnauthorized, _progressBar = true, _triggerCheckServer = true, _noCache;
        private CancellationToken _cancellation;
        /// <summary>
        /// Created anew on each send, so Abort does nothing before the request is sent.
        /// </summary>
        private CancellationTokenSource _abort;

        private REQ(IEnumerable<string> parts) { _parts = parts.ToList(); }

        /// <summary>
        /// Each part is turned into text; null parts become empty segments, and a null array gives
        /// no segments.
        /// </summary>
        public static REQ New(params object[] parts) => new REQ((parts ?? Array.Empty<object>()).Select(p => p?.ToString() ?? ""));

        /// <summary>
        /// Appended as given; GetURL escapes them like the others.
        /// </summary>
        public REQ AppendPath(params string[] parts) { if (parts != null) _parts.AddRange(parts); return this; }
        /// <summary>
        /// Booleans are written lowercase, true or false, instead of bool.ToString's True or False;
        /// a null value becomes an empty string.
        /// </summary>
        public REQ WithParameter(string key, object value) { _parameters.Add((key, value is bool b ? (b ? "true" : "false") : value?.ToString() ?? "")); return this; }
        public REQ WithBody(object body) { _body = body; _hasBody = true; return this; }
        /// <summary>
        /// A blob takes precedence over any body when the request is sent.
        /// </summary>
        public REQ WithBlob(Blob blob, string name) { _blob = blob; _blobName = name; return this; }
        public REQ WithHeaders(Dictionary<string, string> headers) { if (headers != null) foreach (var kv in headers) _headers[kv.Key] = kv.Value; return this; }
        public REQ WithHeader(string key, string value) { _headers[key] = value; return this; }
        public REQ WithCancellationToken(CancellationToken token) { _cancellation = token; return this; }
        public REQ WithSentBytesProgress(Action<float> onSentBytes) { _onSentBytes = onSentBytes; return this; }
        public REQ WithoutAutoLogin() { _autoLogin = false; return this; }
        public REQ WithoutBearerToken() { _bearer = false; return this; }
        /// <summary>
        /// Makes 403 behave like 401: login trigger and UnauthorizedAccessException.
        /// </summary>
        public REQ ForbidMeansUnauthorized() { _forbidMeansUnauthorized = true; return this; }
        public REQ WithoutProgressBar() { _progressBar = false; return this; }
        public REQ DoNotTriggerCheckServer() { _triggerCheckServer = false; return this; }
        /// <summary>
        /// Adds no-cache and no-store Cache-Control to the request.
        /// </summary>
        public REQ DoNotCache() { _noCache = true; return this; }
        // The answer is read as JSON either way.
        public REQ WithObjectLiteralResponse() => this;

        public void Abort() => _abort?.Cancel();

        /// <summary>
        /// Every part and every parameter key and value is percent-escaped and a trailing slash of
        /// ServerURL is dropped, e.g. ServerURL srv/ with parts nodes and "a b" and parameter
        /// field=x gives srv/nodes/a%20b?field=x.
        /// </summary>
        public string GetURL()
        {
            var url = (ServerURL ?? "").TrimEnd('/') + "/" + string.Join("/", _parts.Select(Uri.EscapeDataString));
            if (_parameters.Count > 0) url += "?" + string.Join("&", _parameters.Select(p => Uri.EscapeDataString(p.key) + "=" + Uri.EscapeDataString(p.value)));
            return url;
        }

        public Task<string> GetAsync() => SendAsync(HttpMethod.Get);
        public Task<string> PostAsync() => SendAsync(HttpMethod.Post);
        public Task<string> PutAsync() => SendAsync(HttpMethod.Put);
        public Task<string> DeleteAsync() => SendAsync(HttpMethod.Delete);
        /// <summary>
        /// Json.Parse gives default for an empty answer, so GetAsync&lt;int&gt; on an empty body
        /// yields 0.
        /// </summary>
        public async Task<T> GetAsync<T>() => Json.Parse<T>(await SendAsync(HttpMethod.Get));
        public Task<T> Get<T>() => GetAsync<T>();
        public async Task<T> PostAsync<T>() => Json.Parse<T>(await SendAsync(HttpMethod.Post));
        public async Task<T> PutAsync<T>() => Json.Parse<T>(await SendAsync(HttpMethod.Put));
        public async Task<T> DeleteAsync<T>() => Json.Parse<T>(await SendAsync(HttpMethod.Delete));

        /// <summary>
        /// Shared by every request, so concurrent first requests wait on one restore.
        /// </summary>
        private static Task _restoreStoredSignIn;

        private async Task<string> SendAsync(HttpMethod method)
        {
            // A page load starts with no signed-in user: the token stored by the last sign-in
            // signs the user in again before the first request that carries it.
            if (_bearer && string.IsNullOrEmpty(CurrentUser.AuthToken) && !string.IsNullOrEmpty(LocalStorage.Get("token")))
                await (_restoreStoredSignIn ??= Mosaik.Views.LoginView.AcceptTokenAsync(LocalStorage.Get("token")));
            var msg = new HttpRequestMessage(method, GetURL());
            // The token is read after the restore, so a restored sign-in is already attached to
            // this request.
            if (_bearer && !string.IsNullOrEmpty(CurrentUser.AuthToken)) msg.Headers.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", CurrentUser.AuthToken);
            if (_noCache) msg.Headers.CacheControl = new System.Net.Http.Headers.CacheControlHeaderValue { NoCache = true, NoStore = true };
            // Added without validation, so names and values are sent as given.
            foreach (var kv in _headers) msg.Headers.TryAddWithoutValidation(kv.Key, kv.Value);

            // A file goes as multipart form data: the blob's bytes with its MIME type when it has
            // one.
            if (_blob is object)
            {
                var bytes = await ReadBlobAsync(_blob);
                var file = new ByteArrayContent(bytes);
                var type = Script.Get<string>(_blob, "type");
                if (!string.IsNullOrEmpty(type)) file.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue(type);
                var form = new MultipartFormDataContent();
                // The form field is _blobName or "file"; the file name is the blob's own name,
                // else _blobName, else "file".
                form.Add(file, _blobName ?? "file", Script.Get<string>(_blob, "name") ?? _blobName ?? "file");
                msg.Content = form;
            }
            else if (_hasBody)
            {
                // A string body is JSON-encoded as a string literal, so hello is sent with
                // surrounding quotes; other bodies go through Json.Stringify.
                msg.Content = new StringContent(_body is string s ? JsonConvert.SerializeObject(s) : Json.Stringify(_body), Encoding.UTF8, "application/json");
            }

            // Linked to the caller's token, so either that token or Abort cancels the send and the
            // reading of the answer.
            _abort = CancellationTokenSource.CreateLinkedTokenSource(_cancellation);
            // Abort through REQ.Request reaches only the latest request sent.
            Request = this;
            var showProgress = _progressBar && !DisableAllProgressBars;
            // Counted up before the send and down in finally, so the bar hides once every request
            // has ended, even on failure or cancellation.
            if (showProgress) SetProgress(+1);
            HttpResponseMessage resp;
            string text;
            try
            {
                resp = await _http.SendAsync(msg, _abort.Token);
                // The whole answer is read as text before the status is checked, so error bodies
                // become exception messages.
                text = await resp.Content.ReadAsStringAsync(_abort.Token);
            }
            catch (HttpRequestException)
            {
                // The server could not be reached at all.
                if (_triggerCheckServer) TriggerCheckIfServerIsReady?.Invoke();
                // Rethrown unchanged; a cancellation is not caught here and skips the server
                // check.
                throw;
            }
            finally
            {
                if (showProgress) SetProgress(-1);
                // Cleared only if no later request has replaced it.
                if (Request == this) Request = null;
            }

            // The progress callback is called once, after the upload, with the blob's full size.
            if (_onSentBytes is object && _blob is object) _onSentBytes(Script.Get<float>(_blob, "size"));
            if (resp.IsSuccessStatusCode) return text;

            var status = (int)resp.StatusCode;
            // 401 always means unauthorized; 403 only when ForbidMeansUnauthorized was set.
            if (status == 401 || (status == 403 && _forbidMeansUnauthorized))
            {
                if (_autoLogin) TriggerLogin?.Invoke();
                throw new UnauthorizedAccessException(text);
            }
            switch (status)
            {
                case 400: throw new BadRequestException(text);
                case 403: throw new ForbiddenAccessException(text);
                case 404: throw new NotFoundException(text);
                case 409: throw new ConflictException(text);
                case 429: throw new TooManyRequestsReceivedException(text);
                // Gateway errors ask for a server check, then fall through to the generic
                // exception.
                case 502:
                case 503:
                case 504:
                    if (_triggerCheckServer) TriggerCheckIfServerIsReady?.Invoke();
                    break;
            }
            // Any other status, 502 to 504 included, throws with the method, URL, status and body
            // in the message.
            throw new HttpRequestException($"{method} {GetURL()} failed with {status}: {text}", null, resp.StatusCode);
        }

        // A thin bar at the top of the page while requests are pending.
        private static void SetProgress(int delta)
        {
            // Never below zero; the bar shows while the count is positive.
            _pending = Math.Max(0, _pending + delta);
            try
            {
                // Creates the bar element on first use, once the page body exists, and shows it
                // while the count is above zero; any script error is ignored.
                Script.Write("(function(n){var b=document.getElementById('req-progress-bar');if(!b){if(!document.body)return;b=document.createElement('div');b.id='req-progress-bar';b.style.cssText='position:fixed;top:0;left:0;right:0;height:2px;z-index:100000;background:var(--tss-primary-background-color,#0062FF);display:none';document.body.appendChild(b);}b.style.display=n>0?'block':'none';})({0})", _pending);
            }
            catch { }
        }

        /// <summary>
        /// Set once the two global helpers are installed.
        /// </summary>
        private static bool _blobHelperInstalled;

        /// <summary>
        /// Bound to the global helper written by ReadBlobAsync; it resolves to the blob's bytes as
        /// a Uint8Array.
        /// </summary>
        [JSImport("globalThis.mskReadBlobBytes")]
        private static partial Task<JSObject> ReadBlobJs(JSObject blob);
        /// <summary>
        /// Marshals the Uint8Array into a .NET byte array.
        /// </summary>
        [JSImport("globalThis.mskBlobBytesIdentity")]
        [return: JSMarshalAs<JSType.Array<JSType.Number>>]
        private static partial byte[] BytesOf(JSObject uint8Array);

        private static async Task<byte[]> ReadBlobAsync(Blob blob)
        {
            // The helpers must exist on globalThis before either import is called, so they are
            // written here, once.
            if (!_blobHelperInstalled)
            {
                Script.Write("globalThis.mskReadBlobBytes = b => b.arrayBuffer().then(a => new Uint8Array(a)); globalThis.mskBlobBytesIdentity = u => u;");
                _blobHelperInstalled = true;
            }
            // The JS handle is disposed once the bytes are copied out.
            using var u8 = await ReadBlobJs(blob.JsObject);
            return BytesOf(u8);
        }
    }
}
