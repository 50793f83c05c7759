// Stand-in for the workspace server: the websocket the front end keeps open; pushes {type, data} messages when data changes.
using System.Collections.Concurrent;
using System.Net.WebSockets;
using System.Text;
using System.Text.Json.Nodes;

namespace WorkspaceServer;

public static class Socket
{
    sealed record Client(string UserUID, WebSocket Ws, SemaphoreSlim SendLock);
    static readonly ConcurrentDictionary<Guid, Client> Clients = new();

    public static async Task Accept(HttpContext ctx, Store store)
    {
        if (!ctx.WebSockets.IsWebSocketRequest) { ctx.Response.StatusCode = 400; return; }
        var user = Auth.UserOf(ctx, store);
        if (user == null) { ctx.Response.StatusCode = 401; return; }
        using var ws = await ctx.WebSockets.AcceptWebSocketAsync();
        var id = Guid.NewGuid();
        Clients[id] = new Client(user.UID, ws, new SemaphoreSlim(1));
        var buf = new byte[4096];
        try
        {
            while (ws.State == WebSocketState.Open)
            {
                var r = await ws.ReceiveAsync(buf, ctx.RequestAborted);
                if (r.MessageType == WebSocketMessageType.Close) break;
            }
            if (ws.State == WebSocketState.CloseReceived) await ws.CloseAsync(WebSocketCloseStatus.NormalClosure, null, CancellationToken.None);
        }
        catch (Exception) { }
        finally { Clients.TryRemove(id, out _); }
    }

    /// <summary>Sends {type, uid, data} to every socket of the user, or to all sockets when userUID is null. Data travels as a string (JSON text for objects).</summary>
    public static void Send(string type, JsonNode data, string userUID = null, string about = null) =>
        Send(type, data is JsonValue v && v.GetValueKind() == System.Text.Json.JsonValueKind.String ? (string)v : data?.ToJsonString(Endpoints.Relaxed), userUID, about);

    public static void Send(string type, string data, string userUID = null, string about = null)
    {
        var msg = new JsonObject { ["type"] = type, ["data"] = data };
        if (about != null) msg["uid"] = about;
        var bytes = Encoding.UTF8.GetBytes(msg.ToJsonString(Endpoints.Relaxed));
        foreach (var c in Clients.Values.Where(c => userUID == null || c.UserUID == userUID))
            _ = Task.Run(async () =>
            {
                await c.SendLock.WaitAsync();
                try { if (c.Ws.State == WebSocketState.Open) await c.Ws.SendAsync(bytes, WebSocketMessageType.Text, true, CancellationToken.None); }
                catch (Exception) { }
                finally { c.SendLock.Release(); }
            });
    }
}
