// Stand-in for the workspace server: teams (_AccessGroup nodes with member and admin edges), API tokens and the workspace list.
using System.Text.Json.Nodes;

namespace WorkspaceServer;

public static partial class Endpoints
{
    static void MapGroups(RouteGroupBuilder auth)
    {
        auth.MapGet("/groups", () => Json(Arr(S.OfType("_AccessGroup").OrderBy(Store.Label))));
        auth.MapGet("/groups/of-user/{user}", (string user) => Json(Arr(S.Neighbors(user, new[] { "_AccessGroup" }, new[] { "MemberOf" }))));
        auth.MapGet("/groups/admin-of-user/{user}", (string user) => Json(Arr(S.Neighbors(user, new[] { "_AccessGroup" }, new[] { "AdminOf" }))));
        auth.MapPost("/groups", async (HttpContext ctx) =>
        {
            var b = await Body(ctx);
            if (string.IsNullOrWhiteSpace(Str(b, "Name"))) return Results.BadRequest("A team needs a name.");
            var uid = (string)S.AddNode("_AccessGroup", new JsonObject { ["Name"] = Str(b, "Name"), ["Description"] = Str(b, "Description") ?? "" })["UID"];
            S.Link(uid, Me(ctx).UID, "_HasMember", "MemberOf");
            S.Link(uid, Me(ctx).UID, "_HasAdmin", "AdminOf");
            return Json(uid);
        });
        auth.MapPut("/groups/{uid}", async (HttpContext ctx, string uid) =>
        {
            var b = await Body(ctx);
            return ManageGroup(ctx, uid, g => { g["Name"] = Str(b, "Name") ?? (string)g["Name"]; g["Description"] = Str(b, "Description") ?? (string)g["Description"]; }, true);
        });
        auth.MapDelete("/groups/{uid}", (HttpContext ctx, string uid) => ManageGroup(ctx, uid, g => S.DeleteNode(uid), false));
        auth.MapGet("/groups/{uid}/members/count", (string uid) => Json(S.Neighbors(uid, new[] { "_User" }, new[] { "_HasMember" }).Count));
        auth.MapGet("/groups/{uid}/admins", (string uid) => Json(new JsonArray(S.Neighbors(uid, new[] { "_User" }, new[] { "_HasAdmin" })
            .Select(u => (JsonNode)new JsonObject { ["UID"] = (string)u["UID"], ["UserName"] = (string)u["UserName"], ["FullName"] = (string)u["FullName"], ["Email"] = (string)u["Email"] }).ToArray())));
        auth.MapGet("/groups/{uid}/photo", () => Results.Bytes(Placeholder.Png, "image/png"));
        auth.MapPost("/groups/{uid}/members", async (HttpContext ctx, string uid) =>
        {
            var users = Uids(await Body(ctx)).Where(u => S.Users.ContainsKey(u)).ToList();
            return ManageGroup(ctx, uid, g => { foreach (var u in users) { S.Link(uid, u, "_HasMember", "MemberOf"); S.Unlink(uid, u, "RequestedBy", "RequestedToJoin"); } }, false);
        });
        auth.MapDelete("/groups/{uid}/members/{user}", (HttpContext ctx, string uid, string user) => ManageGroup(ctx, uid, g => S.Unlink(uid, user), false));
        auth.MapPost("/groups/{uid}/admins/{user}", (HttpContext ctx, string uid, string user) =>
            ManageGroup(ctx, uid, g => { S.Link(uid, user, "_HasMember", "MemberOf"); S.Link(uid, user, "_HasAdmin", "AdminOf"); }, false));
        auth.MapDelete("/groups/{uid}/admins/{user}", (HttpContext ctx, string uid, string user) => ManageGroup(ctx, uid, g => S.Unlink(uid, user, "_HasAdmin", "AdminOf"), false));
        // Requests to join wait for a team admin.
        auth.MapPost("/groups/{uid}/join-requests", (HttpContext ctx, string uid) =>
        {
            if (S.Node(uid) is not { } g || (string)g["Type"] != "_AccessGroup") return Results.NotFound();
            S.Link(uid, Me(ctx).UID, "RequestedBy", "RequestedToJoin");
            return Results.Ok();
        });
        auth.MapPost("/groups/join-requests/{user}", async (HttpContext ctx, string user) =>
        {
            var groups = Uids(await Body(ctx));
            return Json(Strs(groups.Where(g => S.EdgesOf(g, new[] { "RequestedBy" }).Any(e => e.To == user))));
        });
        // A notice from a team admin reaches each member as a notification.
        auth.MapPost("/groups/{uid}/notify", async (HttpContext ctx, string uid) =>
        {
            var b = await Body(ctx);
            if (string.IsNullOrWhiteSpace(Str(b, "Title")) || string.IsNullOrWhiteSpace(Str(b, "Message"))) return Results.BadRequest("A notice needs a title and a message.");
            return ManageGroup(ctx, uid, g =>
            {
                foreach (var u in S.Neighbors(uid, new[] { "_User" }, new[] { "_HasMember" }).Select(m => S.Users.GetValueOrDefault((string)m["UID"])).Where(u => u != null))
                {
                    S.AddNode("_Notification", new JsonObject
                    {
                        ["Title"] = $"{Store.Label(g)}: {Str(b, "Title")}", ["HtmlContent"] = System.Net.WebUtility.HtmlEncode(Str(b, "Message")),
                        ["JsonContent"] = b.ToJsonString(), ["For"] = u.UID, ["Read"] = false
                    });
                    Socket.Send("NotificationCountUpdate", Unread(u).ToString(), u.UID);
                }
            }, false);
        });
        auth.MapDelete("/groups/{uid}/join-requests/{user}", (HttpContext ctx, string uid, string user) => ManageGroup(ctx, uid, g => S.Unlink(uid, user, "RequestedBy", "RequestedToJoin"), false));

        auth.MapGet("/tokens", (HttpContext ctx) =>
        {
            lock (S.Gate) return Json(new JsonArray(Tokens().Where(t => (string)t.Value["Owner"] == Me(ctx).UID)
                .Select(t => (JsonNode)new JsonObject { ["UID"] = t.Key, ["Purpose"] = (string)t.Value["Purpose"], ["CreatedBy"] = Me(ctx).UserName, ["ValidUntilUtc"] = (string)t.Value["ValidUntilUtc"] }).ToArray()));
        });
        auth.MapDelete("/tokens/{uid}", (HttpContext ctx, string uid) =>
        {
            lock (S.Gate)
            {
                if (Tokens()[uid] is not JsonObject t || (string)t["Owner"] != Me(ctx).UID) return Results.NotFound();
                Tokens().Remove(uid);
            }
            return Results.Ok();
        });
        // A token's value is shown once; kept beside its id, it signs requests in as its owner (Auth.UserOf) until revoked.
        Delegate create = (HttpContext ctx, string purpose, string path) =>
        {
            var kind = ctx.Request.Path.Value!.Split('/')[3];
            var uid = Store.NewUID();
            var value = Store.NewUID() + Store.NewUID();
            lock (S.Gate) Tokens()[uid] = new JsonObject { ["Owner"] = Me(ctx).UID, ["Value"] = value, ["Purpose"] = purpose ?? "", ["Kind"] = kind, ["Path"] = path, ["Created"] = Store.Now(), ["ValidUntilUtc"] = DateTimeOffset.UtcNow.AddYears(1).ToString("o") };
            return Json(value);
        };
        auth.MapPost("/tokens/{kind}", create);
        auth.MapPost("/tokens/upload/{user}", create);

        // This server holds one workspace.
        auth.MapGet("/workspaces", (HttpContext ctx) => Json(new JsonArray(new JsonObject
        {
            ["Id"] = "local", ["Name"] = (string)S.Settings["AppName"] ?? "Workspace", ["Color"] = "#0062FF", ["DataIcon"] = "", ["Version"] = "stand-in",
            ["IsDesktop"] = false, ["IsOnline"] = true, ["Url"] = $"{ctx.Request.Scheme}://{ctx.Request.Host}/"
        })));
    }

    static JsonObject Tokens() => (S.Settings["Tokens"] ??= new JsonObject()).AsObject();

    /// <summary>Changes a team when the caller is one of its admins or a workspace admin.</summary>
    static IResult ManageGroup(HttpContext ctx, string uid, Action<JsonObject> change, bool answerUID)
    {
        if (S.Node(uid) is not { } g || (string)g["Type"] != "_AccessGroup") return Results.NotFound();
        if (!Me(ctx).IsAdmin && !S.EdgesOf(uid, new[] { "_HasAdmin" }).Any(e => e.To == Me(ctx).UID)) return Results.StatusCode(403);
        lock (S.Gate) change(g);
        return answerUID ? Json(uid) : Results.Ok();
    }
}
