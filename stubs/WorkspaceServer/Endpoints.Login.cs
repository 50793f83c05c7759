// Stand-in for the workspace server: sign-in, token check and renewal, sign-out, readiness, logo and build hash.
using System.Collections.Concurrent;
using System.Text.Json.Nodes;

namespace WorkspaceServer;

public static partial class Endpoints
{
    static readonly ConcurrentDictionary<string, (int Count, DateTimeOffset Since)> Failures = new();

    static void MapLogin(RouteGroupBuilder open, RouteGroupBuilder auth)
    {
        // Wrong user or password: 401; a disabled account: 403; too many failures in a minute: 429.
        Delegate signIn = async (HttpContext ctx) =>
        {
            var b = await Body(ctx);
            string name = Str(b, "Username") ?? Str(b, "UserName") ?? Str(b, "username"), password = Str(b, "Password") ?? Str(b, "password");
            var key = (name ?? "").ToLowerInvariant();
            var f = Failures.GetValueOrDefault(key);
            if (f.Count >= 5 && DateTimeOffset.UtcNow - f.Since < TimeSpan.FromMinutes(1)) return Results.StatusCode(429);
            User u;
            lock (S.Gate) u = S.FindUser(name);
            if (u == null || !Store.CheckPassword(password, u.PasswordHash))
            {
                Failures[key] = DateTimeOffset.UtcNow - f.Since < TimeSpan.FromMinutes(1) ? (f.Count + 1, f.Since) : (1, DateTimeOffset.UtcNow);
                return Results.Unauthorized();
            }
            if (u.Disabled) return Results.StatusCode(403);
            Failures.TryRemove(key, out _);
            return Text(Auth.Issue(u));
        };
        open.MapPost("/login/create", signIn);

        auth.MapGet("/login/check", () => Text(""));
        // A renewed token for the same session, with a fresh expiry.
        auth.MapGet("/login/renew", (HttpContext ctx) => Text(Auth.Issue(Me(ctx), (string)ctx.Items["session"])));
        auth.MapPost("/login/logout", (HttpContext ctx) => { Auth.SignOut((string)ctx.Items["session"]); return Results.Ok(); });
        // No user here has a second factor, so there is never a pending one-time password to finish.
        open.MapPost("/login/create/otp", () => Results.Unauthorized());
        // Only user name and password sign-in exists here: no outside identity providers, no SAML.
        open.MapGet("/login/providers", () => Json(new JsonObject { ["NoEmail"] = false, ["Google"] = false, ["Okta"] = false, ["Auth0"] = false, ["Microsoft"] = false }));
        open.MapGet("/login/saml", () => Json(new JsonObject { ["Enabled"] = false, ["Destination"] = "", ["Payload"] = "" }));
        // No mail goes out from here: reset links are printed on the server's console.
        open.MapPost("/login/reset-password/request", (HttpContext ctx, string email) =>
        {
            var u = S.FindUser(email ?? "");
            if (u != null)
            {
                var token = Store.NewUID() + Store.NewUID();
                lock (S.Gate) ((S.Settings["ResetTokens"] ??= new JsonObject()).AsObject())[token] = u.UID;
                Console.WriteLine($"Password reset for {u.UserName}: {ctx.Request.Scheme}://{ctx.Request.Host}/#/reset-password/{token}");
            }
            return Results.Ok();
        });
        open.MapPost("/login/reset-password", async (HttpContext ctx, string token) =>
        {
            var b = await Body(ctx);
            var password = b is JsonValue v && v.TryGetValue<string>(out var p) ? p : null;
            if (string.IsNullOrWhiteSpace(password) || password.Length < 8) return Text("The password must have at least 8 characters.");
            lock (S.Gate)
            {
                if (S.Settings["ResetTokens"]?[token ?? ""] is not JsonValue uid || !S.Users.TryGetValue((string)uid, out var u)) return Text("This password reset link is not valid.");
                u.PasswordHash = Store.HashPassword(password);
                S.Settings["ResetTokens"].AsObject().Remove(token);
                return Text("Accepted:" + u.UserName);
            }
        });
        open.MapGet("/login/invitation", (string token) =>
        {
            lock (S.Gate) return Text(S.Settings["InvitationTokens"]?[token ?? ""] is JsonValue ? "" : "This invitation is not valid.");
        });
        open.MapPost("/login/invitation/accept", async (HttpContext ctx, string token) =>
        {
            var b = await Body(ctx);
            var password = b is JsonValue v && v.TryGetValue<string>(out var p) ? p : null;
            if (string.IsNullOrWhiteSpace(password) || password.Length < 8) return Text("The password must have at least 8 characters.");
            string email;
            lock (S.Gate)
            {
                if (S.Settings["InvitationTokens"]?[token ?? ""] is not JsonValue e) return Text("This invitation is not valid.");
                email = (string)e;
                S.Settings["InvitationTokens"].AsObject().Remove(token);
            }
            var u = S.FindUser(email) ?? AddUser(email, email.Split('@')[0], "", email, password, false);
            lock (S.Gate) u.PasswordHash = Store.HashPassword(password);
            return Text("Accepted:" + u.UserName);
        });
        // Only user name and password sign-in exists here.
        open.MapGet("/login/{provider}/start", (string provider) => Results.BadRequest($"Sign-in with {provider} is not available on this stand-in server."));
        open.MapGet("/graph/request-access-url", () => Text(""));

        open.MapGet("/graph/ready", () => Text("true"));
        // The page carries no build hash to compare, so the front end is always the current one.
        open.MapGet("/re2/hash", (HttpContext ctx) => Text("Not changed"));
        // The page asks for this on a timer, signed in or not, and does not handle a refusal: it is open.
        open.MapGet("/graph/insight-status", () => Json(new JsonObject { ["Code"] = "updated", ["Value"] = "" }));
        // No relay to other servers runs here: the relay ends at once, as its progress message says.
        auth.MapPost("/graph/relay", (HttpContext ctx) => { Socket.Send("RelayProgress", "done", Me(ctx).UID); return Results.Ok(); });
        open.MapGet("/graph/logo", (HttpContext ctx) =>
        {
            NoStore(ctx);
            var logo = S.Logo;
            return logo != null ? Results.Bytes(logo.Data, logo.ContentType) : Results.Text(Placeholder.Logo, "image/svg+xml");
        });
    }
}
