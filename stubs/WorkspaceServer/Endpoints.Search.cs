// Stand-in for the workspace server: search over the in-memory graph (plain word matching, facets as filters), saved facets.
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Text.Json.Nodes;

namespace WorkspaceServer;

public static partial class Endpoints
{
    static readonly ConcurrentDictionary<string, JsonNode> CachedQueries = new();

    static void MapSearch(RouteGroupBuilder auth)
    {
        // POST search[/space[/{uid}] | /folders/{uid[|uid...]}/is-recursive/{bool}/content/{bool} | /abbreviations ...][/facets]: the hits, or with /facets the counts per facet value.
        Delegate search = async (HttpContext ctx, string rest, int? page, int? pageSize) =>
        {
            var request = await Body(ctx);
            var cached = ctx.Request.Headers["X-Cached-Query"].ToString();
            if (request is not JsonObject && !string.IsNullOrEmpty(cached) && CachedQueries.TryGetValue(cached, out var c)) request = c.DeepClone();
            var req = request as JsonObject ?? new JsonObject();
            // The page may send the path as one encoded segment (folders%2F...), and several folders as one part "a|b".
            var parts = Uri.UnescapeDataString(rest ?? "").Split('/', StringSplitOptions.RemoveEmptyEntries).ToList();
            bool facets = parts.Count > 0 && parts[^1] == "facets";
            if (facets) parts.RemoveAt(parts.Count - 1);
            string space = parts.Count >= 2 && parts[0] == "space" ? parts[1] : null;
            if (parts.Count > 0 && parts[0] == "abbreviations") req["TypesFacet"] = new JsonArray("_Abbreviation");
            if (space != null && Visible(ctx, space, null) == null) return Results.NotFound("No such space.");
            // folders/{uid}/is-recursive/{bool}/content/{bool}: with content true the files in the folder, else its subfolders;
            // recursive takes in what the subfolders hold, all the way down.
            HashSet<string> scope = null;
            if (parts.Count >= 2 && parts[0] == "folders")
            {
                var folders = parts[1].Split('|');
                if (folders.Any(f => S.Node(f) is not { } folder || (string)folder["Type"] != "_Folder")) return Results.NotFound("No such folder.");
                string Flag(string name) { int i = parts.IndexOf(name); return i >= 0 && i + 1 < parts.Count ? parts[i + 1] : null; }
                bool recursive = string.Equals(Flag("is-recursive"), "true", StringComparison.OrdinalIgnoreCase);
                bool content = !string.Equals(Flag("content"), "false", StringComparison.OrdinalIgnoreCase);
                lock (S.Gate)
                {
                    scope = folders.SelectMany(f => FolderContent(f, recursive)).Where(u => S.Nodes.TryGetValue(u, out var n) && ((string)n["Type"] == "_Folder") != content).ToHashSet();
                    // A folder's files take in their attachments (a mail's, in an inbox).
                    if (content) scope.UnionWith(scope.SelectMany(u => S.Neighbors(u, null, new[] { "_HasAttachment" })).Select(n => (string)n["UID"]).ToList());
                }
            }
            return Json(facets ? Facets(Me(ctx), req, space, scope) : RunSearch(Me(ctx), req, space, Math.Max(1, page ?? 1), Math.Clamp(pageSize ?? 20, 1, 500), scope));
        };
        auth.MapPost("/search", search);
        auth.MapPost("/search/{**rest}", search);

        auth.MapPost("/search/clickedthrough/{uid}/{query}", (HttpContext ctx, string uid, string query) =>
        {
            if (S.Node(query) is { } q && S.Node(uid) != null) S.Link(query, uid, "ClickedThrough");
            return Results.Ok();
        });
        auth.MapMethods("/search/forget/searchquery/{uid}", new[] { "DELETE", "POST" }, (string uid) =>
        {
            if (S.Node(uid) is not { } n || (string)n["Type"] != "_SearchQuery") return Results.NotFound();
            S.DeleteNode(uid);
            return Results.Ok();
        });

        auth.MapGet("/search/facets/saved", (HttpContext ctx) => { lock (S.Gate) return Json(Facets(Me(ctx)).DeepClone()); });
        auth.MapPost("/search/facets/saved", async (HttpContext ctx, string name) =>
        {
            var b = await Body(ctx);
            var json = b is JsonValue v && v.TryGetValue<string>(out var s) ? s : b?.ToJsonString();
            if (string.IsNullOrWhiteSpace(name)) return Results.BadRequest("A name is needed.");
            lock (S.Gate) Facets(Me(ctx)).Add(new JsonObject { ["UID"] = Store.NewUID(), ["Name"] = name, ["Json"] = json });
            return Results.Ok();
        });
        auth.MapDelete("/search/facets/saved/{uid}", (HttpContext ctx, string uid) =>
        {
            lock (S.Gate)
            {
                var list = Facets(Me(ctx));
                var f = list.FirstOrDefault(x => (string)x["UID"] == uid);
                if (f == null) return Results.NotFound();
                list.Remove(f);
            }
            return Results.Ok();
        });
    }

    static JsonArray Facets(User u)
    {
        var all = (S.Settings["SavedFacets"] ??= new JsonObject()).AsObject();
        return (all[u.UID] ??= new JsonArray()).AsArray();
    }

    static readonly string[] NewestFirst = { "MostRecentFirst", "Newest", "NewestAdded", "NewestCreated", "Date", "Modified", "ByCreationTimeNewestFirst", "Descending" };

    /// <summary>Filters the nodes the user may see by the request's words and facets, ranks and pages them.</summary>
    static JsonObject RunSearch(User me, JsonObject req, string space, int page, int pageSize, HashSet<string> scope = null)
    {
        var watch = Stopwatch.StartNew();
        var (hits, words, query) = Filter(me, req, space, false, scope);
        // The workspace is on the free plan: hits found only through a file's text are counted (ProCount) and left out.
        // They are counted with the first page (the page shows the count once); later pages answer none.
        var proCount = page > 1 ? 0 : Filter(me, req, space, true, scope).Hits.Count - hits.Count;
        Happened("search/queries");
        var sort = (string)req["SortMode"] ?? "Relevance";
        hits = sort == "ByCreationTimeOldestFirst" ? hits.OrderBy(h => (string)h.Node["Timestamp"]).ToList()
             : NewestFirst.Contains(sort) || words.Length == 0 ? hits.OrderByDescending(h => (string)h.Node["Timestamp"]).ToList()
             : hits.OrderByDescending(h => h.Score).ThenByDescending(h => (string)h.Node["Timestamp"]).ToList();
        var cacheId = Store.NewUID();
        if (CachedQueries.Count > 1000) CachedQueries.Clear();
        CachedQueries[cacheId] = req.DeepClone();
        string queryNode = null;
        if (words.Length > 0 && (string)req["TokenMode"] != "Typing")
        {
            // The same search again refreshes the user's earlier one.
            var earlier = S.OfType("_SearchQuery").FirstOrDefault(n => (string)n["User"] == me.UID && (string)n["Query"] == query);
            if (earlier != null) lock (S.Gate) { earlier["Timestamp"] = Store.Now(); earlier["Count"] = hits.Count; queryNode = (string)earlier["UID"]; }
            else
            {
                queryNode = (string)S.AddNode("_SearchQuery", new JsonObject { ["Query"] = query, ["User"] = me.UID, ["Count"] = hits.Count })["UID"];
                S.Link(me.UID, queryNode, "Searched", "SearchedBy");
            }
        }
        var pageHits = hits.Skip((page - 1) * pageSize).Take(pageSize).Select(h => (JsonNode)new JsonObject
        {
            ["Node"] = Out(h.Node), ["Score"] = h.Score, ["Pinned"] = me.Pins.Contains((string)h.Node["UID"]),
            ["Highlights"] = Highlights(h.Node, words), ["FromVectorSearch"] = false,
            ["Attendees"] = (string)h.Node["Type"] == "_CalendarEvent" ? (h.Node["Attendees"] ?? new JsonArray()).DeepClone() : null,
            ["OrganizationData"] = (string)h.Node["Type"] == "_Organization" ? OrganizationData(h.Node) : null
        }).ToArray();
        var perType = new JsonObject();
        foreach (var g in hits.GroupBy(h => (string)h.Node["Type"])) perType[g.Key] = g.Count();
        return new JsonObject
        {
            ["Results"] = new JsonArray(pageHits), ["Count"] = hits.Count.ToString(), ["ProCount"] = proCount.ToString(),
            ["Stats"] = new JsonObject { ["TotalCount"] = hits.Count, ["CountPerType"] = perType, ["ElapsedMilliseconds"] = watch.Elapsed.TotalMilliseconds },
            ["Request"] = Parsed(req), ["Highlight"] = words.Length == 0 ? null : "(" + string.Join("|", words.Select(System.Text.RegularExpressions.Regex.Escape)) + ")", ["QueryCache"] = cacheId, ["SearchQueryUID"] = queryNode,
            ["Incomplete"] = false, ["StillIndexing"] = false
        };
    }

    /// <summary>The request as the server read it: its query split into plain text tokens.</summary>
    static JsonObject Parsed(JsonObject req)
    {
        var r = req.DeepClone().AsObject();
        var q = (r["Query"] as JsonObject) ?? new JsonObject { ["Value"] = "" };
        if (q["Tokens"] is not JsonArray)
            q["Tokens"] = new JsonArray(((string)q["Value"] ?? "").Split(' ', StringSplitOptions.RemoveEmptyEntries).Select(w => (JsonNode)new JsonObject
            {
                ["Text"] = w.Trim('"'), ["Ignore"] = false, ["IsPartial"] = false, ["IsQuoted"] = w.StartsWith('"'), ["ParsedAs"] = "Text"
            }).ToArray());
        r["Query"] = q;
        return r;
    }

    /// <summary>The counts of node types (and of the values of each value facet asked for) among the hits, leaving the user's own picks of
    /// that facet out; each facet is answered once: among the active ones when the user picked some of its values, else among the others.</summary>
    static JsonObject Facets(User me, JsonObject req, string space, HashSet<string> scope = null)
    {
        var watch = Stopwatch.StartNew();
        var groups = new JsonObject();
        var active = new JsonObject();
        var noTypes = req.DeepClone().AsObject();
        noTypes["TypesFacet"] = new JsonArray();
        var chosen = Uids(req["TypesFacet"]).ToHashSet();
        var (typeHits, _, _) = Filter(me, noTypes, space, false, scope);
        (chosen.Count > 0 ? active : groups)["Type"] = Group(typeHits.GroupBy(h => (string)h.Node["Type"]).Select(g => (g.Key, g.Count()))
            .Concat(chosen.Where(t => typeHits.All(h => (string)h.Node["Type"] != t)).Select(t => (t, 0))), chosen);
        foreach (var (key, values) in req["ValueFacets"] as JsonObject ?? new JsonObject())
        {
            // The values applied before (the page's own filters, not shown) stay applied.
            var without = req.DeepClone().AsObject();
            var before = (values as JsonArray ?? new JsonArray()).Where(v => (bool?)v?["ApplyBefore"] ?? false).Select(v => v.DeepClone()).ToArray();
            // With none applied before the facet is left out (an empty list keeps none).
            if (before.Length > 0) without["ValueFacets"]![key] = new JsonArray(before); else without["ValueFacets"]!.AsObject().Remove(key);
            var (hits, _, _) = Filter(me, without, space, false, scope);
            var field = key.Contains('.') ? key[(key.LastIndexOf('.') + 1)..] : key;
            var picked = (values as JsonArray ?? new JsonArray()).Where(v => !((bool?)v?["ApplyBefore"] ?? false)).Select(v => (string)v?["Value"]).ToHashSet();
            var counts = hits.Select(h => h.Node[field]?.ToString()).Where(v => !string.IsNullOrEmpty(v)).GroupBy(v => v).Select(g => (g.Key, g.Count())).ToList();
            (picked.Count > 0 ? active : groups)[key] = Group(counts.Concat(picked.Where(p => counts.All(c => c.Key != p)).Select(p => (p, 0))), picked);
        }
        var (all, _, _) = Filter(me, req, space, false, scope);
        // The contacts and organizations linked to the hits, counted ("Related.<type>", values are their UIDs).
        foreach (var type in new[] { "_Contact", "_Organization" })
        {
            var key = "Related." + type;
            var picked = ((req["RelatedFacets"] as JsonObject)?[key] as JsonArray ?? new JsonArray()).Select(f => (string)f?["UID"]).ToHashSet();
            List<(string, int)> counts;
            lock (S.Gate) counts = all.SelectMany(h => S.Neighbors((string)h.Node["UID"]).Where(n => (string)n["Type"] == type).Select(n => (string)n["UID"]).Distinct())
                .GroupBy(u => u).Select(g => (g.Key, g.Count())).ToList();
            if (counts.Count > 0 || picked.Count > 0) (picked.Count > 0 ? active : groups)[key] = Group(counts, picked);
        }
        var perType = new JsonObject();
        foreach (var g in all.GroupBy(h => (string)h.Node["Type"])) perType[g.Key] = g.Count();
        return new JsonObject
        {
            ["Facets"] = groups, ["ActiveFacets"] = active,
            ["Stats"] = new JsonObject { ["TotalCount"] = all.Count, ["CountPerType"] = perType, ["ElapsedMilliseconds"] = watch.Elapsed.TotalMilliseconds }
        };
    }

    static JsonObject Group(IEnumerable<(string Value, int Count)> values, HashSet<string> active) => new()
    {
        ["Facets"] = new JsonArray(values.OrderByDescending(v => v.Count).ThenBy(v => v.Value)
            .Select(v => (JsonNode)new JsonObject { ["Value"] = v.Value, ["Count"] = v.Count, ["Active"] = active.Contains(v.Value) }).ToArray())
    };

    static (List<(JsonObject Node, float Score)> Hits, string[] Words, string Query) Filter(User me, JsonObject req, string space, bool withContent, HashSet<string> scope = null)
    {
        string query = (string)req["Query"]?["Value"] ?? "";
        var words = query.Split(' ', StringSplitOptions.RemoveEmptyEntries).Select(w => w.Trim('"', '*')).Where(w => w.Length > 0).ToArray();
        List<string> Strings(string key) => (req[key] as JsonArray)?.Select(x => (string)x).Where(x => x != null).ToList() ?? new();
        var types = Strings("TypesFacet").Concat(Strings("BeforeTypesFacet")).ToHashSet();
        var target = Strings("TargetUIDs");
        var exclude = Strings("ExcludeUIDs").ToHashSet();
        List<(JsonObject Node, float Score)> hits;
        lock (S.Gate)
        {
            // Past searches are found only when asked for by type, and only the user's own; blobs (contents of other nodes) are not results.
            IEnumerable<JsonObject> pool = S.Nodes.Values.Where(n => !me.Hidden.Contains((string)n["UID"]))
                .Where(n => Mine(n, me) && Listed(me, n) && (string)n["Type"] != "_Blob" && ((string)n["Type"] != "_SearchQuery" || types.Contains("_SearchQuery")));
            if (!string.IsNullOrEmpty(space)) pool = SpaceContent(space).Select(S.Node).Where(n => n != null);
            if (scope != null) pool = pool.Where(n => scope.Contains((string)n["UID"]));
            if (req["TargetQuery"] is JsonObject tq) target = target.Count > 0 ? target.Intersect(S.Walk(tq)).ToList() : S.Walk(tq).DefaultIfEmpty("-").ToList();
            if (req["ExcludeQuery"] is JsonObject xq) exclude.UnionWith(S.Walk(xq));
            if (target.Count > 0) pool = pool.Where(n => target.Contains((string)n["UID"]));
            pool = pool.Where(n => !exclude.Contains((string)n["UID"]));
            if (types.Count > 0) pool = pool.Where(n => types.Contains((string)n["Type"]));
            foreach (var (_, facets) in req["RelatedFacets"] as JsonObject ?? new JsonObject())
                foreach (var f in facets as JsonArray ?? new JsonArray())
                {
                    var near = S.Neighbors((string)f["UID"]).Select(n => (string)n["UID"]).ToHashSet();
                    bool invert = (bool?)f["InvertedBehaviour"] ?? false;
                    pool = pool.Where(n => near.Contains((string)n["UID"]) != invert).ToList();
                }
            // A value facet keyed "Type.Field" filters nodes of that type by the field's value (any of the values; inverted ones exclude);
            // nodes of other types stay only when each of its values keeps other types (a page's hidden exclusion doesn't undo the user's pick).
            foreach (var (key, facets) in req["ValueFacets"] as JsonObject ?? new JsonObject())
            {
                var list = (facets as JsonArray ?? new JsonArray()).OfType<JsonObject>().ToList();
                int dot = key.LastIndexOf('.');
                string type = dot > 0 ? key[..dot] : null, field = dot > 0 ? key[(dot + 1)..] : key;
                bool keepOthers = list.All(f => (bool?)f["KeepOtherTypes"] ?? false);
                var yes = list.Where(f => !((bool?)f["InvertedBehaviour"] ?? false)).Select(f => (string)f["Value"]).ToHashSet(StringComparer.OrdinalIgnoreCase);
                var no = list.Where(f => (bool?)f["InvertedBehaviour"] ?? false).Select(f => (string)f["Value"]).ToHashSet(StringComparer.OrdinalIgnoreCase);
                pool = pool.Where(n =>
                {
                    if (type != null && (string)n["Type"] != type) return keepOthers;
                    var values = n[field] is JsonArray a ? a.Select(x => x?.ToString()).ToList() : new List<string> { n[field]?.ToString() };
                    // An empty list keeps none of the values (the page's sources all left out): no node of the type is left.
                    return (yes.Count == 0 && list.Count > 0 || values.Any(yes.Contains)) && !values.Any(no.Contains);
                }).ToList();
            }
            foreach (var (field, f) in req["TimeFacets"] as JsonObject ?? new JsonObject())
            {
                DateTimeOffset? from = DateTimeOffset.TryParse((string)f?["From"], out var a) ? a : null, to = DateTimeOffset.TryParse((string)f?["To"], out var b) ? b : null;
                pool = pool.Where(n => DateTimeOffset.TryParse(n[field]?.ToString(), out var t) && (from == null || t >= from) && (to == null || t <= to)).ToList();
            }
            hits = pool.Select(n => (Node: n, Score: Score(n, words, withContent))).Where(h => words.Length == 0 || h.Score > 0).ToList();
        }
        return (hits, words, query);
    }

    /// <summary>Words found in the label count more than words found elsewhere; a node missing any word scores 0.</summary>
    static float Score(JsonObject n, string[] words, bool withContent)
    {
        if (words.Length == 0) return 1;
        if (!S.Matches(n, string.Join(' ', words), withContent)) return 0;
        var label = Store.Label(n);
        return words.Sum(w => label.Contains(w, StringComparison.OrdinalIgnoreCase) ? 2f : 1f);
    }

    static JsonArray Highlights(JsonObject n, string[] words)
    {
        var list = new JsonArray();
        if (words.Length == 0) return list;
        foreach (var (field, value) in n)
        {
            if (field is "UID" or "Type" or "Timestamp" || value is not JsonValue v || !v.TryGetValue<string>(out var text)) continue;
            var w = words.FirstOrDefault(x => text.Contains(x, StringComparison.OrdinalIgnoreCase));
            if (w == null) continue;
            int i = text.IndexOf(w, StringComparison.OrdinalIgnoreCase), start = Math.Max(0, i - 60), end = Math.Min(text.Length, i + w.Length + 60);
            var snippet = System.Net.WebUtility.HtmlEncode(text[start..i]) + "<b>" + System.Net.WebUtility.HtmlEncode(text.Substring(i, w.Length)) + "</b>" + System.Net.WebUtility.HtmlEncode(text[(i + w.Length)..end]);
            list.Add(new JsonObject { ["Highlight"] = snippet, ["Source"] = field, ["UID"] = n["UID"]?.DeepClone() });
            if (list.Count >= 3) break;
        }
        return list;
    }
}
