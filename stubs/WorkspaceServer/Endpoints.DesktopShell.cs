// Stand-in for the workspace server: what it does for the desktop app (the shell stand-in in stubs/DesktopShell): desktop
// tokens of a machine, accounts made from the app's welcome page (a code "mailed" to the address, written to the console),
// the workspace's requests to the shell (open the dashboard at a route, open the search box ...), the clipboard history
// the shell reports, and the token that connects a workspace to the app.
using System.Text.Json.Nodes;

namespace WorkspaceServer;

public static partial class Endpoints
{
    /// <summary>Desktop token -> the UID of its user ("" while the machine has no account yet).</summary>
    static JsonObject DesktopTokens() => (S.Settings["DesktopTokens"] ??= new JsonObject()).AsObject();
    /// <summary>Desktop token -> the account it asked for and the code sent for it.</summary>
    static JsonObject PendingAccounts() => (S.Settings["PendingAccounts"] ??= new JsonObject()).AsObject();
    /// <summary>User UID -> what the workspace asked their shell to do, not yet taken.</summary>
    static JsonObject ShellRequests() => (S.Settings["ShellRequests"] ??= new JsonObject()).AsObject();

    static string NewDesktopToken(string userUID)
    {
        var t = Store.NewUID() + Store.NewUID();
        lock (S.Gate) DesktopTokens()[t] = userUID ?? "";
        return t;
    }

    static bool IsDesktopToken(string t) { lock (S.Gate) return t != null && DesktopTokens().ContainsKey(t); }

    static void AskShell(User u, JsonObject request) { lock (S.Gate) ((ShellRequests()[u.UID] ??= new JsonArray()).AsArray()).Add(request); }

    static void MapDesktopShell(RouteGroupBuilder open, RouteGroupBuilder auth)
    {
        // The shell's own calls: a desktop token for the machine, a sign-in for the account that token made, its requests.
        open.MapPost("/desktop/shell/token", () => Json(NewDesktopToken(null)));
        open.MapPost("/desktop/shell/sign-in", async (HttpContext ctx) =>
        {
            var t = Str(await Body(ctx), "DesktopToken");
            User u = null;
            lock (S.Gate) if (t != null && (string)DesktopTokens()[t] is { Length: > 0 } uid) S.Users.TryGetValue(uid, out u);
            return u == null ? Json((JsonNode)null) : Json(Auth.Issue(u));
        });
        auth.MapPost("/desktop/shell/requests", (HttpContext ctx) =>
        {
            lock (S.Gate)
            {
                var list = ShellRequests()[Me(ctx).UID] as JsonArray ?? new JsonArray();
                ShellRequests().Remove(Me(ctx).UID);
                return Json(list);
            }
        });

        auth.MapGet("/desktop/token", (HttpContext ctx) => Json(NewDesktopToken(Me(ctx).UID)));

        // Accounts made from the welcome page, with the machine's desktop token, and sign-ins of known addresses from there.
        open.MapPost("/desktop/account", async (HttpContext ctx) =>
        {
            var b = await Body(ctx);
            string first = Str(b, "FirstName")?.Trim(), last = Str(b, "LastName")?.Trim(), email = Str(b, "Email")?.Trim(), t = Str(b, "DesktopToken");
            if (!IsDesktopToken(t)) return Results.Unauthorized();
            // A known address gets a new code that signs its account in (names aren't asked for then).
            User known;
            lock (S.Gate) known = S.FindUser(email);
            if (known == null && (string.IsNullOrEmpty(first) || string.IsNullOrEmpty(last)) || string.IsNullOrEmpty(email) || !email.Contains('@')) return Json(false);
            var code = System.Security.Cryptography.RandomNumberGenerator.GetInt32(0, 1000000).ToString("D6");
            lock (S.Gate) PendingAccounts()[t] = new JsonObject { ["Email"] = email, ["FirstName"] = first, ["LastName"] = last, ["Code"] = code, ["UserUID"] = known?.UID };
            Console.WriteLine($"Account code for {email}: {code}");
            return Json(true);
        });
        open.MapPost("/desktop/account/university", () => Json(""));
        open.MapPost("/desktop/account/confirm", async (HttpContext ctx) =>
        {
            var b = await Body(ctx);
            var t = Str(b, "DesktopToken");
            if (!IsDesktopToken(t)) return Results.Unauthorized();
            lock (S.Gate)
            {
                if (PendingAccounts()[t] is not JsonObject p || (string)p["Email"] != Str(b, "Email")?.Trim()) return Json("No account was asked for with this address.");
                if ((string)p["Code"] != Str(b, "OtpCode")) return Json("This code is not the one we sent.");
                var u = (string)p["UserUID"] is { } known ? S.Users[known] : AddUser((string)p["Email"], (string)p["FirstName"], (string)p["LastName"], (string)p["Email"], null, false);
                DesktopTokens()[t] = u.UID;
                PendingAccounts().Remove(t);
                return Json("");
            }
        });

        // The workspace asks the user's shell to open something (the dashboard at a route, the search box, the welcome page).
        auth.MapPost("/desktop/open/{what}", (HttpContext ctx, string what, string route) =>
        {
            AskShell(Me(ctx), new JsonObject { ["What"] = what, ["Route"] = route });
            return Results.Ok();
        });

        // A copy the shell saw on the machine becomes an entry of the user's clipboard history.
        auth.MapPost("/desktop/clipboard/entries", async (HttpContext ctx) =>
        {
            var text = Str(await Body(ctx), "Text");
            if (string.IsNullOrEmpty(text)) return Results.BadRequest("Nothing was copied.");
            var uid = (string)S.AddNode("_ClipboardEntry", new JsonObject { ["TextContent"] = text, ["DataType"] = "Text", ["Owner"] = Me(ctx).UID })["UID"];
            Socket.Send("ClipboardUpdate", uid, Me(ctx).UID);
            return Json(uid);
        });

        // A workspace connected to the app: the token the browser hands over is one of the user's desktop tokens.
        auth.MapPost("/desktop/workspaces/connect", async (HttpContext ctx) =>
        {
            var t = (await Body(ctx)) is JsonValue v ? v.ToString().Trim() : null;
            string uid;
            lock (S.Gate) uid = t != null ? (string)DesktopTokens()[t] : null;
            return Json(string.IsNullOrEmpty(uid)
                ? new JsonObject { ["Success"] = false, ["WorkspaceID"] = null, ["ErrorMessage"] = "This token is not one this workspace issued." }
                : new JsonObject { ["Success"] = true, ["WorkspaceID"] = $"{ctx.Request.Scheme}://{ctx.Request.Host}", ["ErrorMessage"] = null });
        });
    }
}
