/*
 * Keeps one live socket to the server and fans its messages out to subscribers. Connect starts a
 * background loop in RunAsync that opens the socket, reads whole messages in ReceiveAsync and
 * passes each to Dispatch, then reconnects with a growing delay until Disconnect or sign-out
 * cancels it. Dispatch picks the subscriptions of the message's type, drops those whose owner
 * element has left the page, filters by the id they are about and calls each handler. All state is
 * static and shared, and _stop's token ties a loop to the Connect that started it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using H5;
using Mosaik.Helpers;
using Mosaik.Schema;
using Newtonsoft.Json.Linq;
using Tesserae;
using UID;
using static H5.Core.dom;

namespace Mosaik.API
{
    /// <summary>
    /// The one socket to the server (ServerURL with http→ws + "/ws?token=..."). Each message is JSON
    /// {"type": SocketMsgType name, "uid": optional id it is about, "data": string}; it goes to the subscribers of its type.
    /// A subscription bound to an owner (component or element) ends once the owner has been on the page and is removed.
    /// </summary>
    public static class Websocket
    {
        private sealed class Subscription : IDisposable
        {
            public object Owner;
            public HTMLElement OwnerElement;
            /// <summary>
            /// Set once the owner's element is seen connected; only after that does leaving the
            /// page end the subscription.
            /// </summary>
            public bool OwnerSeenOnPage;
            public SocketMsgType Type;
            public UID128 About;
            public Action<string> OnMessage;
            public bool Disposed;
            /// <summary>
            /// Sets Disposed as well as removing, because Dispatch iterates a snapshot that may
            /// still hold this entry.
            /// </summary>
            public void Dispose() { Disposed = true; _subscriptions.Remove(this); }
        }

        private static readonly List<Subscription> _subscriptions = new List<Subscription>();
        private static ClientWebSocket _socket;
        private static CancellationTokenSource _stop;
        private static bool _connecting;

        // Signing out closes the socket; the next Connect opens it with the new user's token.
        static Websocket() => CurrentUser.onLogout += (_, __) => Disconnect();

        public static bool IsClosed => _socket is null || _socket.State != WebSocketState.Open;

        public static IDisposable Subscribe(object owner, SocketMsgType type, Action<string> onMessage) => Add(owner, type, null, onMessage);
        public static IDisposable Subscribe(object owner, SocketMsgType type, UID128 about, Action<string> onMessage) => Add(owner, type, about, onMessage);
        public static IDisposable SubscribeForever(SocketMsgType type, Action<string> onMessage) => Add(null, type, null, onMessage);

        private static IDisposable Add(object owner, SocketMsgType type, UID128 about, Action<string> onMessage)
        {
            var s = new Subscription { Owner = owner, Type = type, About = about, OnMessage = onMessage };
            _subscriptions.Add(s);
            return s;
        }

        /// <summary>Opens the socket unless it is open or opening; while not told to disconnect, a dropped socket is reopened after retryDelayMs (doubling up to 30 s).</summary>
        public static void Connect(string serverURL, int retryDelayMs = 1000)
        {
            // A second call while a socket is opening or open does nothing.
            if (_connecting || !IsClosed) return;
            // Any older loop is cancelled so only one RunAsync reconnects at a time.
            _stop?.Cancel();
            _stop = new CancellationTokenSource();
            _ = RunAsync(serverURL, retryDelayMs, _stop.Token);
        }

        public static void Disconnect()
        {
            _stop?.Cancel();
            _stop = null;
            try { _socket?.Abort(); } catch { }
            _socket = null;
        }

        private static string SocketURL(string serverURL)
        {
            var url = (serverURL ?? "").TrimEnd('/');
            if (url.StartsWith("https://", StringComparison.OrdinalIgnoreCase)) url = "wss://" + url.Substring(8);
            else if (url.StartsWith("http://", StringComparison.OrdinalIgnoreCase)) url = "ws://" + url.Substring(7);
            return url + "/ws?token=" + Uri.EscapeDataString(CurrentUser.AuthToken ?? "");
        }

        private static async Task RunAsync(string serverURL, int retryDelayMs, CancellationToken stop)
        {
            // The delay never goes below 250 ms. With retryDelayMs 1000 the waits after drops are
            // 1, 2, 4, 8, 16, then 30 s onward, and a successful connect resets it.
            var delay = Math.Max(250, retryDelayMs);
            while (!stop.IsCancellationRequested)
            {
                var socket = new ClientWebSocket();
                try
                {
                    _connecting = true;
                    await socket.ConnectAsync(new Uri(SocketURL(serverURL)), stop);
                    _socket = socket;
                    _connecting = false;
                    delay = Math.Max(250, retryDelayMs);
                    await ReceiveAsync(socket, stop);
                }
                catch (Exception e) when (!(e is OperationCanceledException))
                {
                    console.log("Websocket closed: " + e.Message);
                }
                finally
                {
                    _connecting = false;
                    // Cleared only if it still holds this socket, since a later Connect may
                    // already have installed another.
                    if (_socket == socket) _socket = null;
                    socket.Dispose();
                }
                // Without a token (signed out) the loop ends instead of retrying.
                if (stop.IsCancellationRequested || string.IsNullOrEmpty(CurrentUser.AuthToken)) return;
                try { await Task.Delay(delay, stop); } catch (OperationCanceledException) { return; }
                delay = Math.Min(30000, delay * 2);
            }
        }

        private static async Task ReceiveAsync(ClientWebSocket socket, CancellationToken stop)
        {
            // Frames arrive in chunks of up to 16 KB; text is accumulated until EndOfMessage, then
            // dispatched and the builder cleared.
            var buffer = new byte[16 * 1024];
            var text = new StringBuilder();
            while (socket.State == WebSocketState.Open && !stop.IsCancellationRequested)
            {
                var result = await socket.ReceiveAsync(new ArraySegment<byte>(buffer), stop);
                // A close frame ends reading; RunAsync then waits and reconnects unless stopped.
                if (result.MessageType == WebSocketMessageType.Close) return;
                text.Append(Encoding.UTF8.GetString(buffer, 0, result.Count));
                if (!result.EndOfMessage) continue;
                var message = text.ToString();
                text.Clear();
                Dispatch(message);
            }
        }

        private static void Dispatch(string message)
        {
            JObject msg;
            try { msg = JObject.Parse(message); }
            catch { console.log("Websocket: unreadable message", message); return; }

            // Type names match case-insensitively; an unknown type is dropped without a log.
            if (!Enum.TryParse<SocketMsgType>((string)msg["type"], true, out var type)) return;
            var uid = (string)msg["uid"];
            var dataToken = msg["data"];
            // A string data is passed as is, a missing or null one as null, anything else as
            // compact JSON text, e.g. {"a":1}.
            var data = dataToken is null || dataToken.Type == JTokenType.Null ? null : dataToken.Type == JTokenType.String ? (string)dataToken : dataToken.ToString(Newtonsoft.Json.Formatting.None);

            // ToArray snapshots the matches, so handlers may subscribe or dispose while this loop
            // runs.
            foreach (var s in _subscriptions.Where(s => s.Type == type).ToArray())
            {
                if (s.Disposed) continue;
                if (!OwnerAlive(s)) { s.Dispose(); continue; }
                // Subscriptions with an About id only receive messages whose uid equals its string
                // form.
                if (s.About is object && !string.Equals(s.About.ToString(), uid, StringComparison.Ordinal)) continue;
                // A throwing handler is logged and does not stop the remaining ones.
                try { s.OnMessage(data); }
                catch (Exception e) { console.log("Websocket subscriber failed", e.ToString()); }
            }
        }

        private static bool OwnerAlive(Subscription s)
        {
            // Resolved once and cached; a component owner is rendered to find its element.
            var element = s.OwnerElement ??= s.Owner switch
            {
                HTMLElement el => el,
                IComponent c => c.Render(),
                _ => null,
            };
            // No element means no lifetime tie, as with SubscribeForever or a non-UI owner.
            if (element is null) return true;
            var onPage = Script.Get<bool>(element, "isConnected");
            if (onPage) { s.OwnerSeenOnPage = true; return true; }
            // Not yet on the page stays alive, so subscribing before mounting works; off the page
            // after being seen ends it.
            return !s.OwnerSeenOnPage;
        }
    }
}
