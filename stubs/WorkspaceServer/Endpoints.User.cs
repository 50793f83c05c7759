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
            string previous = Str(b, "Previous"), password = Str(b, "Password");
            if (string.IsNullOrWhiteSpace(password) || password.Length < 8) return Results.BadRequest("The new password must have at least 8 characters.");
            if (!Store.CheckPassword(previous, me.PasswordHash)) return Results.BadRequest("The previous password does not match.");
            lock (S.Gate) me.PasswordHash = Store.HashPassword(password);
            return Results.Ok();
        });
        auth.MapGet("/users", (HttpContext ctx) => { lock (S.Gate) return Json(Arr(S.Users.Values.Select(Profile))); });

        // Photos: nobody has uploaded one, so each is the blank placeholder.
        open.MapGet("/users/user/no-photo", () => Results.Text(Placeholder.NoPhoto, "image/svg+xml"));
        open.MapGet("/users/user/{uid}/photo/public", () => Results.Text(Placeholder.NoPhoto, "image/svg+xml"));
    }

    static JsonObject Profile(User u) => new()
    {
        ["UID"] = u.UID, ["UserName"] = u.UserName, ["FirstName"] = u.FirstName, ["LastName"] = u.LastName,
        ["Email"] = u.Email, ["IsAdmin"] = u.IsAdmin, ["FullName"] = $"{u.FirstName} {u.LastName}"
    };
}
