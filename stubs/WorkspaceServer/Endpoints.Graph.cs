// Stand-in for the workspace server: nodes of the graph (fetch, update, delete, pin) and their neighbors.
using System.Text.Json.Nodes;

namespace WorkspaceServer;

public static partial class Endpoints
{
    static void MapGraph(RouteGroupBuilder open, RouteGroupBuilder auth)
    {
        // A space the user sees is a _Space node too, read from the space itself.
        auth.MapGet("/nodes/{uid}", (HttpContext ctx, string uid) => S.Node(uid) is { } n ? (Mine(n, Me(ctx)) ? Json(Out(n)) : Results.NotFound())
            : Visible(ctx, uid, null) is { } sp ? Json(SpaceNode(sp)) : Results.NotFound());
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
                // Without fields the nodes come light: their names and short properties, not their content.
                var nodes = S.Walk(q).Select(S.Node).Where(n => n != null).Select(n => fields == false ? WithoutContent(n) : n).ToList();
                return Json(new JsonObject { ["Nodes"] = Arr(nodes), ["Count"] = nodes.Count });
            }
        });
        auth.MapPost("/query/uids", async (HttpContext ctx) =>
        {
            var q = await Body(ctx);
            lock (S.Gate) return Json(new JsonObject { ["UIDs"] = Strs(S.Walk(q)) });
        });

        auth.MapGet("/nodes/{uid}/label", (string uid, string field) => S.Node(uid) is { } n ? Text(LabelOf(n, field)) : Results.NotFound());
        auth.MapPost("/nodes/labels", async (HttpContext ctx, string field) =>
        {
            var o = new JsonObject();
            foreach (var uid in (await Body(ctx) as JsonArray ?? new JsonArray()).Select(u => (string)u))
                if (S.Node(uid) is { } n) o[uid] = LabelOf(n, field);
            return Json(o);
        });
        auth.MapGet("/nodes/{uid}/type", (string uid) => S.Node(uid) is { } n ? Text((string)n["Type"]) : Results.NotFound());
        auth.MapPost("/nodes/types", async (HttpContext ctx) =>
        {
            var o = new JsonObject();
            foreach (var uid in (await Body(ctx) as JsonArray ?? new JsonArray()).Select(u => (string)u))
                if (S.Node(uid) is { } n) o[uid] = (string)n["Type"];
            return Json(o);
        });
        auth.MapGet("/nodes/{uid}/edges/count", (string uid) => Json(S.EdgesOf(uid).Count));

        // How many neighbors the nodes have, by edge type and then node type.
        auth.MapPost("/nodes/neighbors/summary", async (HttpContext ctx) =>
        {
            var summary = new JsonObject();
            var uids = Uids(await Body(ctx));
            lock (S.Gate)
                foreach (var uid in uids)
                    foreach (var e in S.EdgesOf(uid))
                        if (S.Nodes.TryGetValue(e.To, out var to))
                        {
                            var byType = (summary[e.Type] ??= new JsonObject()).AsObject();
                            byType[(string)to["Type"]] = ((int?)byType[(string)to["Type"]] ?? 0) + 1;
                        }
            return Json(new JsonObject { ["EdgeTypes"] = summary });
        });
        // The neighbors of UIDs of the filter's node and edge types (the filters list what may come: empty ones bring
        // no new node), and every edge among them and the visible nodes.
        auth.MapPost("/nodes/expand", async (HttpContext ctx) =>
        {
            var b = await Body(ctx);
            var nodeTypes = Uids(b?["FilterNodeTypes"]);
            var edgeTypes = Uids(b?["FilterEdgeTypes"]);
            int skip = (int?)b?["Skip"] ?? 0, limit = (int?)b?["Limit"] ?? -1;
            lock (S.Gate)
            {
                var start = Uids(b?["UIDs"]);
                var found = (nodeTypes.Count == 0 || edgeTypes.Count == 0 ? Enumerable.Empty<JsonObject>() : start.SelectMany(u => S.Neighbors(u, nodeTypes, edgeTypes)))
                    .Select(n => (string)n["UID"]).Distinct().Skip(skip);
                if (limit >= 0) found = found.Take(limit);
                var nodes = start.Concat(found).Distinct().ToList();
                var shown = nodes.Concat(Uids(b?["VisibleUIDs"])).ToHashSet();
                var edges = S.Edges.Where(e => nodes.Contains(e.From) && shown.Contains(e.To) && (edgeTypes.Count == 0 || edgeTypes.Contains(e.Type)))
                    .Select(e => (JsonNode)new JsonObject { ["UID"] = EdgeUID(e), ["From"] = e.From, ["To"] = e.To, ["EdgeName"] = e.Type }).ToArray();
                return Json(new JsonObject { ["NodesUIDs"] = Strs(nodes), ["Edges"] = new JsonArray(edges) });
            }
        });
        // Shortest path (breadth first) from From to To, at most MaxLevels edges long; empty when there is none.
        auth.MapPost("/nodes/path", async (HttpContext ctx) =>
        {
            var b = await Body(ctx);
            string from = Str(b, "From"), to = Str(b, "To");
            int max = (int?)b?["MaxLevels"] ?? 6;
            var previous = new Dictionary<string, string> { [from ?? ""] = null };
            var frontier = new List<string> { from };
            lock (S.Gate)
                for (int level = 0; level < max && frontier.Count > 0 && !previous.ContainsKey(to ?? ""); level++)
                    frontier = frontier.SelectMany(u => S.EdgesOf(u)).Where(e => previous.TryAdd(e.To, e.From)).Select(e => e.To).ToList();
            if (to == null || !previous.ContainsKey(to)) return Json(new JsonArray());
            var path = new List<string>();
            for (var at = to; at != null; at = previous[at]) path.Insert(0, at);
            return Json(Strs(path));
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

    /// <summary>The first non-empty of the '|'-separated fields (a '.' reads inside an object field); the usual label otherwise.</summary>
    static string LabelOf(JsonObject n, string fields)
    {
        lock (S.Gate)
        {
            foreach (var f in (fields ?? "").Split('|', StringSplitOptions.RemoveEmptyEntries))
            {
                JsonNode v = n;
                foreach (var part in f.Split('.')) v = v is JsonObject o ? o[part] : null;
                if (v is JsonValue jv && jv.ToString() is { Length: > 0 } text) return text;
            }
            return Store.Label(n);
        }
    }

    static readonly HashSet<string> ContentFields = new() { "HTML", "Text", "TextContent", "RenderHTML", "Document", "DescriptionHTML", "HtmlContent", "HTMLBody" };
    static JsonObject WithoutContent(JsonObject n) => new(n.Where(kv => !ContentFields.Contains(kv.Key)).Select(kv => KeyValuePair.Create(kv.Key, kv.Value?.DeepClone())));

    /// <summary>Notes, notifications, past searches and clipboard entries belong to their user; everything else is the workspace's.</summary>
    static bool Mine(JsonObject n, User me) => (string)n["Type"] switch
    {
        "_Note" => (string)n["Owner"] == me.UID,
        "_Notification" => (string)n["For"] == me.UID,
        "_SearchQuery" => (string)n["User"] == me.UID,
        "_ClipboardEntry" => (string)n["Owner"] == me.UID,
        _ => true
    };

    /// <summary>A stable id for an edge (edges are stored by their ends and type).</summary>
    static string EdgeUID(Edge e)
    {
        var h = System.Security.Cryptography.SHA256.HashData(System.Text.Encoding.UTF8.GetBytes($"{e.From}>{e.Type}>{e.To}"));
        const string chars = "0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz";
        return new string(h.Take(22).Select(x => chars[x % 62]).ToArray());
    }

    /// <summary>Tells every open page that a node changed (EntityUpdate, about the node).</summary>
    static void NodeChanged(string uid, string kind)
    {
        Happened("nodes/changed");
        var n = S.Node(uid);
        Socket.Send("EntityUpdate", new JsonObject { ["EType"] = "Node", ["UID"] = uid, ["Type"] = n == null ? null : (string)n["Type"], ["Change"] = kind }, about: uid);
    }
}
