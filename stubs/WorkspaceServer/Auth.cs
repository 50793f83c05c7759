// Stand-in for the workspace server: sign-in tokens (HS256 JWTs, one session each) and finding the caller's user.
using System.Collections.Concurrent;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Nodes;

namespace WorkspaceServer;

public static class Auth
{
    static readonly byte[] Key = RandomNumberGenerator.GetBytes(32);
    static readonly ConcurrentDictionary<string, string> Sessions = new(); // session id -> user UID
    public static readonly TimeSpan Lifetime = TimeSpan.FromHours(8);

    static string B64(byte[] b) => Convert.ToBase64String(b).TrimEnd('=').Replace('+', '-').Replace('/', '_');
    static byte[] UnB64(string s)
    {
        s = s.Replace('-', '+').Replace('_', '/');
        return Convert.FromBase64String(s + new string('=', (4 - s.Length % 4) % 4));
    }

    /// <summary>A token for a new session, or for the given session when renewing.</summary>
    public static string Issue(User u, string session = null)
    {
        session ??= Store.NewUID();
        Sessions[session] = u.UID;
        var now = DateTimeOffset.UtcNow;
        var claims = new JsonObject
        {
            ["UID"] = u.UID, ["UserName"] = u.UserName, ["FirstName"] = u.FirstName, ["LastName"] = u.LastName, ["Email"] = u.Email,
            ["IsAdmin"] = u.IsAdmin ? "true" : "false", ["PwdChanged"] = "true", ["Roles"] = u.IsAdmin ? "Admin" : "", ["AccessGroups"] = "",
            ["RenewExp"] = now.Add(Lifetime).ToUnixTimeSeconds().ToString(), ["sid"] = session,
            ["aud"] = "workspace", ["iss"] = "workspace", ["nbf"] = now.AddMinutes(-1).ToUnixTimeSeconds(), ["exp"] = now.Add(Lifetime).ToUnixTimeSeconds()
        };
        var head = B64(Encoding.UTF8.GetBytes("{\"alg\":\"HS256\",\"typ\":\"JWT\"}"));
        var body = B64(Encoding.UTF8.GetBytes(claims.ToJsonString()));
        return $"{head}.{body}.{B64(HMACSHA256.HashData(Key, Encoding.ASCII.GetBytes($"{head}.{body}")))}";
    }

    /// <summary>The session id of a token that is well signed, unexpired and not signed out; null otherwise.</summary>
    public static string SessionOf(string token)
    {
        var parts = (token ?? "").Split('.');
        if (parts.Length != 3) return null;
        try
        {
            var sig = UnB64(parts[2]);
            if (!CryptographicOperations.FixedTimeEquals(sig, HMACSHA256.HashData(Key, Encoding.ASCII.GetBytes($"{parts[0]}.{parts[1]}")))) return null;
            var claims = JsonNode.Parse(UnB64(parts[1]))!;
            if ((long)claims["exp"] < DateTimeOffset.UtcNow.ToUnixTimeSeconds()) return null;
            var sid = (string)claims["sid"];
            return sid != null && Sessions.TryGetValue(sid, out var uid) && uid == (string)claims["UID"] ? sid : null;
        }
        catch { return null; }
    }

    static readonly ConcurrentDictionary<string, (string UserUID, DateTimeOffset Until)> FileTokens = new();

    /// <summary>A short-lived token a plain link can carry (?token=) to download as the user.</summary>
    public static string IssueFileToken(User u)
    {
        var t = Store.NewUID() + Store.NewUID();
        FileTokens[t] = (u.UID, DateTimeOffset.UtcNow.AddMinutes(10));
        return t;
    }

    public static void SignOut(string session) => Sessions.TryRemove(session ?? "", out _);

    public static string TokenOf(HttpContext ctx)
    {
        var h = ctx.Request.Headers.Authorization.ToString();
        if (h.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase)) return h[7..].Trim();
        return ctx.Request.Query["token"].FirstOrDefault() ?? ctx.Request.Query["t"].FirstOrDefault();
    }

    /// <summary>The signed-in user of the request, or null.</summary>
    public static User UserOf(HttpContext ctx, Store store)
    {
        if (ctx.Items.TryGetValue("user", out var cached)) return (User)cached;
        var token = TokenOf(ctx);
        var sid = SessionOf(token);
        User u = null;
        if (sid != null && Sessions.TryGetValue(sid, out var uid)) lock (store.Gate) store.Users.TryGetValue(uid, out u);
        else if (token != null && FileTokens.TryGetValue(token, out var ft) && ft.Until > DateTimeOffset.UtcNow) lock (store.Gate) store.Users.TryGetValue(ft.UserUID, out u);
        // An API token made on the tokens page (Endpoints.Groups.cs) signs in as the user who made it.
        else if (token != null) lock (store.Gate) if ((store.Settings["Tokens"] as JsonObject)?.FirstOrDefault(t => (string)t.Value["Value"] == token).Value?["Owner"] is { } owner) store.Users.TryGetValue((string)owner, out u);
        if (u is { Disabled: true }) u = null;
        ctx.Items["user"] = u;
        ctx.Items["session"] = sid;
        return u;
    }
}
