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
        // No mail is sent from here, so no reset or invitation token is ever handed out; any token is unknown.
        open.MapPost("/login/reset-password/request", () => Results.Ok());
        open.MapPost("/login/reset-password", () => Text("This password reset link is not valid."));
        open.MapGet("/login/invitation", () => Text("This invitation is not valid."));
        open.MapPost("/login/invitation/accept", () => Text("This invitation is not valid."));
        open.MapGet("/graph/request-access-url", () => Text(""));

        open.MapGet("/graph/ready", () => Text("true"));
        // The page carries no build hash to compare, so the front end is always the current one.
        open.MapGet("/re2/hash", (HttpContext ctx) => Text("Not changed"));
        auth.MapGet("/graph/insight-status", () => Json(new JsonObject { ["Code"] = "updated", ["Value"] = "" }));
        auth.MapPost("/graph/relay", () => Results.Ok());
        open.MapGet("/graph/logo", (HttpContext ctx) =>
        {
            NoStore(ctx);
            var logo = S.Logo;
            return logo != null ? Results.Bytes(logo.Data, logo.ContentType) : Results.Text(Placeholder.Logo, "image/svg+xml");
        });
    }
}
