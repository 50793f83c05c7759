// Stand-in for the workspace server: nodes of the graph (fetch, update, delete, pin) and their neighbors.
using System.Text.Json.Nodes;

namespace WorkspaceServer;

public static partial class Endpoints
{
    static void MapGraph(RouteGroupBuilder open, RouteGroupBuilder auth)
    {
        auth.MapGet("/nodes/{uid}", (string uid) => S.Node(uid) is { } n ? Json(Out(n)) : Results.NotFound());
        // Sets the given fields; UID, Type and Timestamp stay the server's.
        auth.MapPut("/nodes/{uid}", async (HttpContext ctx, string uid) =>
        {
            var n = S.Node(uid);
            if (n == null) return Results.NotFound();
            if (await Body(ctx) is not JsonObject b) return Results.BadRequest("Send the fields as a JSON object.");
            lock (S.Gate)
            {
                foreach (var (k, v) in b) if (k is not ("UID" or "Type" or "Timestamp")) n[k] = v?.DeepClone();
                n["Timestamp"] = Store.Now();
            }
            NodeChanged(uid, "Update");
            return Results.Ok();
        });
        auth.MapDelete("/nodes/{uid}", (string uid) =>
        {
            if (!S.DeleteNode(uid)) return Results.NotFound();
            NodeChanged(uid, "Delete");
            return Results.Ok();
        });
        auth.MapPost("/nodes/{uid}/viewed", (HttpContext ctx, string uid, bool? markAsViewed) =>
        {
            lock (S.Gate) { if (markAsViewed ?? true) Me(ctx).Viewed[uid] = DateTimeOffset.UtcNow; else Me(ctx).Viewed.Remove(uid); }
            return Results.Ok();
        });
        auth.MapPost("/nodes/{uid}/viewed-for", (HttpContext ctx, string uid) => { lock (S.Gate) Me(ctx).Viewed[uid] = DateTimeOffset.UtcNow; return Results.Ok(); });
        auth.MapPost("/nodes/hidden/{uid}", (HttpContext ctx, string uid) =>
        {
            lock (S.Gate) if (!Me(ctx).Hidden.Contains(uid)) Me(ctx).Hidden.Add(uid);
            return Results.Ok();
        });
        auth.MapGet("/nodes/hidden", (HttpContext ctx, int? page, int? pageSize) =>
        {
            lock (S.Gate)
            {
                var all = Me(ctx).Hidden;
                int size = Math.Max(1, pageSize ?? 50);
                return Json(new JsonObject { ["Hidden"] = Strs(all.Skip((page ?? 0) * size).Take(size)), ["Total"] = all.Count });
            }
        });

        auth.MapPost("/query", async (HttpContext ctx, bool? fields) =>
        {
            var q = await Body(ctx);
            lock (S.Gate)
            {
                var nodes = S.Walk(q).Select(S.Node).Where(n => n != null).Select(n => fields == false ? new JsonObject { ["UID"] = n["UID"]?.DeepClone(), ["Type"] = n["Type"]?.DeepClone(), ["Timestamp"] = n["Timestamp"]?.DeepClone() } : n).ToList();
                return Json(new JsonObject { ["Nodes"] = Arr(nodes), ["Count"] = nodes.Count });
            }
        });
        auth.MapPost("/query/uids", async (HttpContext ctx) =>
        {
            var q = await Body(ctx);
            lock (S.Gate) return Json(new JsonObject { ["UIDs"] = Strs(S.Walk(q)) });
        });

        auth.MapGet("/nodes/pinned", (HttpContext ctx) =>
        {
            lock (S.Gate) return Json(Arr(Me(ctx).Pins.Select(S.Node).Where(n => n != null)));
        });
        auth.MapGet("/nodes/pinned/{uid}", (HttpContext ctx, string uid) => { lock (S.Gate) return Json(Me(ctx).Pins.Contains(uid)); });
        auth.MapPost("/nodes/pinned/{uid}", (HttpContext ctx, string uid) =>
        {
            if (S.Node(uid) == null) return Results.NotFound();
            lock (S.Gate) if (!Me(ctx).Pins.Contains(uid)) Me(ctx).Pins.Add(uid);
            return Results.Ok();
        });
        auth.MapDelete("/nodes/pinned/{uid}", (HttpContext ctx, string uid) => { lock (S.Gate) Me(ctx).Pins.Remove(uid); return Results.Ok(); });
        }

    /// <summary>Tells every open page that a node changed (EntityUpdate, about the node).</summary>
    static void NodeChanged(string uid, string kind)
    {
        var n = S.Node(uid);
        Socket.Send("EntityUpdate", new JsonObject { ["UID"] = uid, ["Type"] = n == null ? null : (string)n["Type"], ["Kind"] = kind }, about: uid);
    }
}
