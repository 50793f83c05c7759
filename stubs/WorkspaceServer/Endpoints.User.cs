// Stand-in for the workspace server: the signed-in user's storage, preferences, profile and photo; users for admins.
using System.Text.Json.Nodes;

namespace WorkspaceServer;

public static partial class Endpoints
{
    static void MapUser(RouteGroupBuilder open, RouteGroupBuilder auth, RouteGroupBuilder admin)
    {
        auth.MapGet("/user/storage", (HttpContext ctx) =>
        {
            var o = new JsonObject();
            lock (S.Gate) foreach (var (k, v) in Me(ctx).Storage) o[k] = v;
            return Json(o);
        });
        // A null Value removes the key; other windows of the user hear of it on the socket.
        auth.MapPost("/user/storage", async (HttpContext ctx) =>
        {
            var b = await Body(ctx);
            var me = Me(ctx);
            string key = Str(b, "Key"), value = Str(b, "Value");
            if (string.IsNullOrEmpty(key)) return Results.BadRequest();
            lock (S.Gate) { if (value == null) me.Storage.Remove(key); else me.Storage[key] = value; }
            Socket.Send("USER_STORAGE_UPDATE", new JsonObject { ["Key"] = key, ["Value"] = value }, me.UID);
            return Results.Ok();
        });

        auth.MapGet("/users/preferences", (HttpContext ctx) => { lock (S.Gate) return Json(Me(ctx).Preferences); });
        auth.MapPost("/users/preferences", async (HttpContext ctx) =>
        {
            if (await Body(ctx) is not JsonObject b) return Results.BadRequest();
            var me = Me(ctx);
            lock (S.Gate) foreach (var (k, v) in b) me.Preferences[k] = v?.DeepClone();
            return Results.Ok();
        });

        auth.MapGet("/users/profile", (HttpContext ctx) => Json(Profile(Me(ctx))));
        auth.MapPost("/users/profile", async (HttpContext ctx) =>
        {
            var b = await Body(ctx);
            var me = Me(ctx);
            lock (S.Gate)
            {
                me.FirstName = Str(b, "FirstName") ?? me.FirstName;
                me.LastName = Str(b, "LastName") ?? me.LastName;
                me.Email = Str(b, "Email") ?? me.Email;
                var n = S.Nodes[me.UID];
                n["FullName"] = $"{me.FirstName} {me.LastName}";
                n["Email"] = me.Email;
            }
            return Json(Profile(me));
        });
        // The first password of a workspace is replaced: the previous one must match.
        auth.MapPut("/users/password", async (HttpContext ctx) =>
        {
            var b = await Body(ctx);
            var me = Me(ctx);
            string previous = Str(b, "Previous") ?? Str(b, "CurrentPassword"), password = Str(b, "Password") ?? Str(b, "NewPassword");
            if (string.IsNullOrWhiteSpace(password) || password.Length < 8) return Results.BadRequest("The new password must have at least 8 characters.");
            if (!Store.CheckPassword(previous, me.PasswordHash)) return Results.BadRequest("The previous password does not match.");
            lock (S.Gate) me.PasswordHash = Store.HashPassword(password);
            return Results.Ok();
        });
        auth.MapGet("/users/list", () => { lock (S.Gate) return Json(Arr(S.Users.Values.OrderBy(u => u.UserName).Select(Profile))); });
        auth.MapGet("/users/profiles", (HttpContext ctx) =>
        {
            var me = Me(ctx);
            return Json(new JsonArray(new JsonObject { ["UID"] = me.UID, ["ProfileName"] = me.UserName, ["FirstName"] = me.FirstName, ["LastName"] = me.LastName, ["Email"] = me.Email }));
        });
        auth.MapPost("/users/language", (HttpContext ctx, string language) => { lock (S.Gate) Me(ctx).Preferences["Language"] = language; return Results.Ok(); });
        // Desktop apps sign in with a refresh token; none runs here, so the browser's session is the only one.
        // The token a browser hands to the desktop app to connect it to this workspace as this user.
        auth.MapGet("/users/desktop-refresh-token", (HttpContext ctx) => Json(NewDesktopToken(Me(ctx).UID)));
        // Invitations: no mail goes out from here, so each invitation link is printed on the server's console.
        admin.MapPost("/users/invite", async (HttpContext ctx) =>
        {
            var emails = Uids((await Body(ctx))?["Emails"]).Select(e => e.Trim()).Where(e => e.Contains('@')).ToList();
            foreach (var email in emails)
            {
                if (S.FindUser(email) != null) continue;
                var token = Store.NewUID() + Store.NewUID();
                lock (S.Gate) ((S.Settings["InvitationTokens"] ??= new JsonObject()).AsObject())[token] = email;
                Console.WriteLine($"Invitation for {email}: {ctx.Request.Scheme}://{ctx.Request.Host}/#/accept-invite/{token}");
            }
            return Results.Ok();
        });
        admin.MapPost("/users/user", async (HttpContext ctx) =>
        {
            var b = await Body(ctx);
            var name = Str(b, "UserName") ?? Str(b, "Email");
            if (string.IsNullOrWhiteSpace(name)) return Results.BadRequest("A user name is needed.");
            if (S.FindUser(name) != null) return Results.Conflict("This user exists.");
            var u = AddUser(name, Str(b, "FirstName"), Str(b, "LastName"), Str(b, "Email") ?? "", null, (b?["Roles"] as JsonArray)?.Any(r => (string)r == "Admin") == true);
            return Json(u.UID);
        });
        // A user may change or delete their own account; others' accounts need an admin.
        auth.MapPut("/users/user/{uid}", async (HttpContext ctx, string uid) =>
        {
            var b = await Body(ctx);
            var me = Me(ctx);
            if (!me.IsAdmin && uid != me.UID) return Results.StatusCode(403);
            lock (S.Gate)
            {
                if (!S.Users.TryGetValue(uid, out var u)) return Results.NotFound();
                u.UserName = Str(b, "UserName") ?? u.UserName;
                u.FirstName = Str(b, "FirstName") ?? u.FirstName;
                u.LastName = Str(b, "LastName") ?? u.LastName;
                u.Email = Str(b, "Email") ?? u.Email;
                if (me.IsAdmin && b?["Roles"] is JsonArray roles) u.IsAdmin = roles.Any(r => (string)r == "Admin");
                var n = S.Nodes[u.UID];
                n["UserName"] = u.UserName; n["FullName"] = $"{u.FirstName} {u.LastName}"; n["Email"] = u.Email;
            }
            return Results.Ok();
        });
        auth.MapDelete("/users/user/{uid}", (HttpContext ctx, string uid) =>
        {
            var me = Me(ctx);
            if (!me.IsAdmin && uid != me.UID) return Results.StatusCode(403);
            lock (S.Gate) if (!S.Users.Remove(uid)) return Results.NotFound();
            S.DeleteNode(uid);
            return Results.Ok();
        });
        admin.MapGet("/users/seats", () => Json(1000 - S.Users.Count));
        auth.MapGet("/users/user/{uid}/photo", () => Text(""));
        auth.MapPost("/users/user/{uid}/photo", () => Results.BadRequest("Photos can't be stored on this stand-in server."));
        // Two-factor sign-in is not offered here.
        auth.MapGet("/users/user/{uid}/2fa", () => Json(new JsonArray()));
        auth.MapPost("/users/user/{uid}/2fa/{name}", () => Results.BadRequest("Two-factor sign-in is not offered on this stand-in server."));
        auth.MapPost("/users/user/{uid}/2fa/{name}/confirm", () => Results.NotFound());
        auth.MapGet("/users/user/{uid}/2fa/{name}/qrcode", () => Results.NotFound());
        auth.MapDelete("/users/user/{uid}/2fa/{name}", () => Results.NotFound());

        // Photos: nobody has uploaded one, so each is the blank placeholder.
        open.MapGet("/users/user/no-photo", () => Results.Text(Placeholder.NoPhoto, "image/svg+xml"));
        open.MapGet("/users/user/{uid}/photo/public", () => Results.Text(Placeholder.NoPhoto, "image/svg+xml"));
    }

    internal static User AddUser(string userName, string first, string last, string email, string password, bool isAdmin)
    {
        var u = new User
        {
            UID = Store.NewUID(), UserName = userName, FirstName = first ?? "", LastName = last ?? "", Email = email ?? "", IsAdmin = isAdmin,
            PasswordHash = Store.HashPassword(password ?? Store.NewUID())
        };
        lock (S.Gate) S.Users[u.UID] = u;
        S.AddNode("_User", new JsonObject { ["UserName"] = u.UserName, ["FullName"] = $"{u.FirstName} {u.LastName}".Trim(), ["Email"] = u.Email }, u.UID);
        return u;
    }

    static JsonObject Profile(User u) => new()
    {
        ["UID"] = u.UID, ["UserName"] = u.UserName, ["FirstName"] = u.FirstName, ["LastName"] = u.LastName,
        ["Email"] = u.Email, ["IsAdmin"] = u.IsAdmin, ["FullName"] = $"{u.FirstName} {u.LastName}"
    };
}
