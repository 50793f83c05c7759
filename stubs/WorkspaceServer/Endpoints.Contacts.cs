// Stand-in for the workspace server: contacts and organizations, comments on nodes, notifications, chat message context.
using System.Text.Json.Nodes;

namespace WorkspaceServer;

public static partial class Endpoints
{
    const string ObsoleteFlag = "11oBSo1ete111oBSo1ete1";

    static void MapContacts(RouteGroupBuilder auth)
    {
        auth.MapGet("/contacts/sources", () => Json(Strs(S.OfType("_Contact").Concat(S.OfType("_Organization")).Select(n => (string)n["Source"] ?? "Manual").Distinct().OrderBy(x => x))));
        // The most popular are the most connected.
        auth.MapGet("/contacts/popular", (HttpContext ctx) => Json(Arr(Popular(Me(ctx), "_Contact"))));
        auth.MapGet("/contacts/organizations/popular", (HttpContext ctx) => Json(Arr(Popular(Me(ctx), "_Organization"))));
        auth.MapGet("/contacts/from-email", (string email) =>
            S.OfType("_Contact").FirstOrDefault(c => string.Equals((string)c["Email"], email?.Trim(), StringComparison.OrdinalIgnoreCase)) is { } c ? Json((string)c["UID"]) : Results.NotFound());

        // A message with the messages of its channel around it, in time order.
        auth.MapGet("/chat-messages/{uid}/context", (string uid, int? previous, int? next) =>
        {
            if (S.Node(uid) is not { } m) return Results.NotFound();
            var channel = S.Neighbors(uid, new[] { "_MessageChannel" }).FirstOrDefault();
            var all = channel == null ? new List<JsonObject> { m } : S.Neighbors((string)channel["UID"], new[] { "_Message" }).OrderBy(x => (string)x["Timestamp"]).ToList();
            int i = all.IndexOf(m);
            return Json(new JsonObject
            {
                ["Message"] = Out(m),
                ["PreviousMessages"] = Arr(all.Take(Math.Max(0, i)).TakeLast(previous ?? 5)),
                ["NextMessages"] = Arr(all.Skip(i + 1).Take(next ?? 5))
            });
        });

        // Comments are _Comment nodes linked to what they are about.
        auth.MapGet("/comments/{uid}", (HttpContext ctx, string uid, int? skip, int? count) =>
            Json(new JsonObject { ["Comments"] = new JsonArray(CommentsOf(uid).Skip(skip ?? 0).Take(count ?? int.MaxValue).Select(c => (JsonNode)CommentOut(c, Me(ctx))).ToArray()) }));
        auth.MapGet("/comments/{uid}/any", (string uid) => Json(CommentsOf(uid).Any()));
        auth.MapGet("/comments/comment/{uid}", (HttpContext ctx, string uid) =>
            S.Node(uid) is { } c && (string)c["Type"] == "_Comment" ? Json(CommentOut(c, Me(ctx))) : Results.NotFound());
        auth.MapPost("/comments/{uid}", async (HttpContext ctx, string uid, string type) =>
        {
            if (S.Node(uid) == null) return Results.NotFound();
            var b = await Body(ctx);
            var text = b is JsonValue v && v.TryGetValue<string>(out var t) ? t : b?.ToJsonString() ?? "";
            if (string.IsNullOrWhiteSpace(text)) return Results.BadRequest("The comment is empty.");
            var c = (string)S.AddNode("_Comment", new JsonObject { ["TextContent"] = text, ["Author"] = Me(ctx).UID, ["CommentType"] = type ?? "Comment" })["UID"];
            S.Link(uid, c, "HasComment", "CommentOn");
            NodeChanged(uid, "Update");
            return Json(c);
        });
        auth.MapDelete("/comments/{uid}/{comment}", (HttpContext ctx, string uid, string comment) =>
        {
            if (S.Node(comment) is not { } c || (string)c["Type"] != "_Comment") return Results.NotFound();
            if ((string)c["Author"] != Me(ctx).UID && !Me(ctx).IsAdmin) return Results.StatusCode(403);
            S.DeleteNode(comment);
            return Results.Ok();
        });
        auth.MapPost("/comments/{uid}/obsolete", (string uid) =>
        {
            if (S.Node(uid) == null) return Results.NotFound();
            if (S.Node(ObsoleteFlag) == null) S.AddNode("_StatusFlags", new JsonObject { ["Name"] = "Obsolete" }, ObsoleteFlag);
            S.Link(uid, ObsoleteFlag, "HasFlag", "_HasObsoleted");
            NodeChanged(uid, "Update");
            return Results.Ok();
        });
        auth.MapDelete("/comments/{uid}/obsolete", (string uid) => { S.Unlink(uid, ObsoleteFlag); NodeChanged(uid, "Update"); return Results.Ok(); });

        // Notifications are _Notification nodes addressed to a user.
        auth.MapGet("/notifications", (HttpContext ctx) => Json(new JsonObject
        {
            ["MostRecent"] = new JsonArray(Notifications(Me(ctx)).Take(50).Select(n => (JsonNode)new JsonObject
            {
                ["UID"] = (string)n["UID"], ["Title"] = (string)n["Title"], ["HtmlContent"] = (string)n["HtmlContent"], ["JsonContent"] = (string)n["JsonContent"],
                ["Timestamp"] = (string)n["Timestamp"], ["Read"] = (bool?)n["Read"] ?? false
            }).ToArray())
        }));
        auth.MapPost("/notifications/{uid}/read", (HttpContext ctx, string uid) => { MarkRead(Me(ctx), new[] { uid }); return Results.Ok(); });
        auth.MapPost("/notifications/read", async (HttpContext ctx) => { MarkRead(Me(ctx), Uids(await Body(ctx))); return Results.Ok(); });
        auth.MapDelete("/notifications/{uid}", (HttpContext ctx, string uid) =>
        {
            if (Notifications(Me(ctx)).All(n => (string)n["UID"] != uid)) return Results.NotFound();
            S.DeleteNode(uid);
            Socket.Send("NotificationCountUpdate", Unread(Me(ctx)).ToString(), Me(ctx).UID);
            return Results.Ok();
        });
        // A suggestion goes to every admin as a notification.
        auth.MapPost("/notifications/suggestion", async (HttpContext ctx) =>
        {
            var b = await Body(ctx);
            var me = Me(ctx);
            foreach (var admin in S.Users.Values.Where(u => u.IsAdmin).ToList())
            {
                S.AddNode("_Notification", new JsonObject
                {
                    ["Title"] = $"Suggestion from {me.FirstName} {me.LastName}", ["HtmlContent"] = System.Net.WebUtility.HtmlEncode(b?.ToJsonString() ?? ""),
                    ["JsonContent"] = b?.ToJsonString(), ["For"] = admin.UID, ["Read"] = false
                });
                Socket.Send("NotificationCountUpdate", Unread(admin).ToString(), admin.UID);
            }
            return Results.Ok();
        });
    }

    static List<JsonObject> Popular(User me, string type) =>
        S.OfType(type).Where(n => Listed(me, n)).OrderByDescending(n => S.EdgesOf((string)n["UID"]).Count).ThenBy(Store.Label).Take(20)
         .Select(n => type == "_Organization" ? OrganizationData(n) : WithSources(n)).ToList();

    /// <summary>Whether the user's lists show the node: a contact or organization with no related data (nothing linked to it) only when
    /// the user's "Contacts" preference shows all contacts (ShowEmptyContactsAndOrganizations).</summary>
    static bool Listed(User me, JsonObject n) => (string)n["Type"] is not ("_Contact" or "_Organization")
        || ((bool?)me.Preferences["ShowEmptyContactsAndOrganizations"] ?? false) || S.EdgesOf((string)n["UID"]).Count > 0;

    static JsonObject WithSources(JsonObject n) { var o = Out(n); o["Sources"] = new JsonArray((string)n["Source"] ?? "Manual"); return o; }

    // An organization with its members (the contacts it is _OrganizationOf), as the contact lists show it.
    static JsonObject OrganizationData(JsonObject n)
    {
        var o = WithSources(n);
        var members = S.Neighbors((string)n["UID"], new[] { "_Contact" }, new[] { "_OrganizationOf" });
        o["TopMembers"] = new JsonArray(members.Take(5).Select(m => (JsonNode)(string)m["UID"]).ToArray());
        o["MembersCount"] = members.Count;
        return o;
    }

    static List<JsonObject> CommentsOf(string uid) => S.Neighbors(uid, new[] { "_Comment" }).OrderBy(c => (string)c["Timestamp"]).ToList();

    static JsonObject CommentOut(JsonObject c, User me)
    {
        var author = (string)c["Author"];
        User who;
        lock (S.Gate) S.Users.TryGetValue(author ?? "", out who);
        return new JsonObject
        {
            ["UID"] = (string)c["UID"], ["TextContent"] = (string)c["TextContent"], ["Timestamp"] = (string)c["Timestamp"],
            ["Author"] = new JsonObject { ["UID"] = author, ["FullNameIfKnown"] = who == null ? null : $"{who.FirstName} {who.LastName}" },
            ["CanDelete"] = author == me.UID || me.IsAdmin
        };
    }

    static List<JsonObject> Notifications(User u) => S.OfType("_Notification").Where(n => (string)n["For"] == u.UID).OrderByDescending(n => (string)n["Timestamp"]).ToList();
    static int Unread(User u) => Notifications(u).Count(n => !((bool?)n["Read"] ?? false));

    static void MarkRead(User u, IEnumerable<string> uids)
    {
        var set = uids.ToHashSet();
        lock (S.Gate) foreach (var n in Notifications(u).Where(n => set.Contains((string)n["UID"]))) n["Read"] = true;
        Socket.Send("NotificationCountUpdate", Unread(u).ToString(), u.UID);
    }
}
