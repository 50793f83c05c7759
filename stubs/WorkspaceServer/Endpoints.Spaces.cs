// Stand-in for the workspace server: spaces (user-defined collections and saved searches), their content and sharing.
using System.IO.Compression;
using System.Text.Json.Nodes;

namespace WorkspaceServer;

public static partial class Endpoints
{
    static void MapSpaces(RouteGroupBuilder auth)
    {
        auth.MapGet("/spaces/metadata", (HttpContext ctx) => Json(SpacesMetadata(Me(ctx), _ => true)));
        auth.MapGet("/spaces/parents/{uid}", (HttpContext ctx, string uid) =>
            Json(SpacesMetadata(Me(ctx), sp => (sp["Content"] as JsonArray)?.Any(c => (string)c == uid) == true)));

        auth.MapGet("/spaces/space/{uid}", (HttpContext ctx, string uid) => Visible(ctx, uid, "UserDefined") is { } sp ? Json(SpaceOut(sp, Me(ctx))) : Results.NotFound());
        auth.MapPost("/spaces/space", async (HttpContext ctx) => { var b = await Body(ctx); return Json(CreateSpace(Me(ctx), b, "UserDefined")); });
        auth.MapPut("/spaces/space/{uid}", async (HttpContext ctx, string uid) => UpdateSpace(ctx, uid, "UserDefined", await Body(ctx)));
        auth.MapDelete("/spaces/space/{uid}", (HttpContext ctx, string uid, bool? withUploadedFiles) =>
        {
            if (Visible(ctx, uid, "UserDefined") is not { } sp) return Results.NotFound();
            if (!CanManage(sp, Me(ctx))) return Results.StatusCode(403);
            lock (S.Gate)
            {
                S.Spaces.Remove(uid);
                SpacesChanged(sp);
                if (withUploadedFiles == true)
                    foreach (var c in Content(sp).Where(c => (string)S.Node(c)?["UploadedTo"] == uid).ToList()) S.DeleteNode(c);
            }
            return Results.Ok();
        });
        auth.MapGet("/spaces/space/{uid}/content", (HttpContext ctx, string uid) =>
        {
            if (Visible(ctx, uid, null) is not { } sp) return Results.NotFound();
            lock (S.Gate) return Json(new JsonArray(Content(sp).Select(S.Node).Where(n => n != null).Select(n => (JsonNode)new JsonObject { ["UID"] = (string)n["UID"], ["Type"] = (string)n["Type"] }).ToArray()));
        });
        auth.MapPost("/spaces/space/{uid}/content/{node}", (HttpContext ctx, string uid, string node) =>
        {
            if (Visible(ctx, uid, "UserDefined") is not { } sp) return Results.NotFound();
            if (S.Node(node) == null) return Results.NotFound("No such node.");
            lock (S.Gate) if (!Content(sp).Contains(node)) ((JsonArray)(sp["Content"] ??= new JsonArray())).Add(node);
            return Results.Ok();
        });
        auth.MapDelete("/spaces/space/{uid}/content/{node}", (HttpContext ctx, string uid, string node) =>
        {
            if (Visible(ctx, uid, "UserDefined") is not { } sp) return Results.NotFound();
            lock (S.Gate) if (sp["Content"] is JsonArray a && a.FirstOrDefault(c => (string)c == node) is { } item) a.Remove(item);
            return Results.Ok();
        });
        // The files of a space as one zip; the download link carries a file token instead of the bearer header.
        auth.MapGet("/spaces/space/{uid}/download", (HttpContext ctx, string uid) =>
        {
            if (Visible(ctx, uid, "UserDefined") is not { } sp) return Results.NotFound();
            var ms = new MemoryStream();
            using (var zip = new ZipArchive(ms, ZipArchiveMode.Create, true))
                lock (S.Gate)
                    foreach (var c in Content(sp))
                        if (S.Files.TryGetValue(c, out var f))
                        {
                            using var e = zip.CreateEntry(f.Name).Open();
                            e.Write(f.Data);
                        }
            return Results.File(ms.ToArray(), "application/zip", $"{(string)sp["DisplayName"]}.zip");
        });

        auth.MapGet("/spaces/saved-search/{uid}", (HttpContext ctx, string uid) => Visible(ctx, uid, "SavedSearch") is { } sp ? Json(SpaceOut(sp, Me(ctx))) : Results.NotFound());
        auth.MapPost("/spaces/saved-search", async (HttpContext ctx) => { var b = await Body(ctx); return Json(CreateSpace(Me(ctx), b, "SavedSearch")); });
        auth.MapPut("/spaces/saved-search/{uid}", async (HttpContext ctx, string uid) => UpdateSpace(ctx, uid, "SavedSearch", await Body(ctx)));
        auth.MapPost("/spaces/saved-search/{uid}/read", (HttpContext ctx, string uid) =>
        {
            if (Visible(ctx, uid, "SavedSearch") is not { } sp) return Results.NotFound();
            lock (S.Gate) sp["LastSeenDate"] = Store.Now();
            return Results.Ok();
        });

        // Sharing: members of a space see it; admins of it (and its owner) manage it.
        auth.MapPost("/share/{uid}", (HttpContext ctx, string uid) => Manage(ctx, uid, sp => sp["IsSharedSpace"] = true));
        auth.MapDelete("/share/{uid}", (HttpContext ctx, string uid) => Manage(ctx, uid, sp =>
        {
            sp["IsSharedSpace"] = false;
            sp["Members"] = new JsonArray((string)sp["Owner"]);
            sp["Admins"] = new JsonArray((string)sp["Owner"]);
        }));
        auth.MapGet("/share/{uid}/access", (HttpContext ctx, string uid) =>
        {
            if (Visible(ctx, uid, null) is not { } sp) return Results.NotFound();
            lock (S.Gate) return Json(new JsonObject { ["Members"] = Arr(Members(sp).Select(S.Node).Where(n => n != null)), ["Admins"] = Strs(Admins(sp)) });
        });
        auth.MapPost("/share/{uid}/access", async (HttpContext ctx, string uid) =>
        {
            var users = (await Body(ctx) as JsonArray ?? new JsonArray()).Select(u => (string)u).Where(u => u != null && S.Users.ContainsKey(u)).ToList();
            return Manage(ctx, uid, sp =>
            {
                sp["IsSharedSpace"] = true;
                foreach (var u in users) if (!Members(sp).Contains(u)) ((JsonArray)sp["Members"]).Add(u);
            });
        });
        auth.MapDelete("/share/{uid}/access/me", (HttpContext ctx, string uid) =>
        {
            if (Visible(ctx, uid, null) is not { } sp) return Results.NotFound();
            var me = Me(ctx);
            if ((string)sp["Owner"] == me.UID) return Results.BadRequest("The owner of a space can't leave it.");
            lock (S.Gate) { SpacesChanged(sp); Remove(sp, "Members", me.UID); Remove(sp, "Admins", me.UID); }
            return Text("");
        });
        auth.MapDelete("/share/{uid}/access/{user}", (HttpContext ctx, string uid, string user) =>
            Manage(ctx, uid, sp => { if ((string)sp["Owner"] != user) { Remove(sp, "Members", user); Remove(sp, "Admins", user); } }));
        auth.MapPost("/share/{uid}/admins/{user}", (HttpContext ctx, string uid, string user) => Manage(ctx, uid, sp =>
        {
            if (!Members(sp).Contains(user)) ((JsonArray)sp["Members"]).Add(user);
            if (!Admins(sp).Contains(user)) ((JsonArray)sp["Admins"]).Add(user);
        }));
        auth.MapDelete("/share/{uid}/admins/{user}", (HttpContext ctx, string uid, string user) =>
            Manage(ctx, uid, sp => { if ((string)sp["Owner"] != user) Remove(sp, "Admins", user); }));
    }

    static List<string> Content(JsonObject sp) => (sp["Content"] as JsonArray)?.Select(c => (string)c).ToList() ?? new();
    static List<string> Members(JsonObject sp) => (sp["Members"] ??= new JsonArray()).AsArray().Select(c => (string)c).ToList();
    static List<string> Admins(JsonObject sp) => (sp["Admins"] ??= new JsonArray()).AsArray().Select(c => (string)c).ToList();
    static void Remove(JsonObject sp, string list, string uid)
    {
        if (sp[list] is JsonArray a) foreach (var x in a.Where(x => (string)x == uid).ToList()) a.Remove(x);
    }

    static bool CanSee(JsonObject sp, User u) => (string)sp["Owner"] == u.UID || Members(sp).Contains(u.UID);
    static bool CanManage(JsonObject sp, User u) => (string)sp["Owner"] == u.UID || Admins(sp).Contains(u.UID);

    static JsonObject Visible(HttpContext ctx, string uid, string kind)
    {
        lock (S.Gate)
            return S.Spaces.TryGetValue(uid ?? "", out var sp) && (kind == null || (string)sp["Kind"] == kind) && CanSee(sp, Me(ctx)) ? sp : null;
    }

    static IResult Manage(HttpContext ctx, string uid, Action<JsonObject> change)
    {
        if (Visible(ctx, uid, null) is not { } sp) return Results.NotFound();
        if (!CanManage(sp, Me(ctx))) return Results.StatusCode(403);
        lock (S.Gate) { var before = Members(sp); change(sp); SpacesChanged(sp, before); }
        return Results.Ok();
    }

    /// <summary>Tells each member of the space (and each of the former members given) that their spaces changed: an empty StatusUpdate has the app load its spaces again.</summary>
    static void SpacesChanged(JsonObject sp, IEnumerable<string> formerMembers = null)
    {
        foreach (var u in Members(sp).Concat(formerMembers ?? Enumerable.Empty<string>()).Distinct()) Socket.Send("StatusUpdate", "", u);
    }

    /// <summary>The content of a space by its uid: the listed nodes, or for a saved search the nodes it finds.</summary>
    static List<string> SpaceContent(string uid)
    {
        if (!S.Spaces.TryGetValue(uid, out var sp)) return new();
        if ((string)sp["Kind"] != "SavedSearch") return Content(sp);
        var words = (JsonNode.Parse((string)sp["SavedSearchRequest"] ?? "{}")?["Query"]?["Value"] as JsonValue)?.ToString() ?? "";
        return S.Nodes.Values.Where(n => (string)n["Type"] != "_SearchQuery" && S.Matches(n, words)).Select(n => (string)n["UID"]).ToList();
    }

    static JsonObject SpaceOut(JsonObject sp, User me)
    {
        var o = new JsonObject();
        foreach (var k in new[] { "TaskUID", "DisplayName", "Description", "Icon", "FaIcon", "Image", "IsSharedSpace", "SavedSearchRequest", "LastSeenDate" })
            if (sp.ContainsKey(k)) o[k] = sp[k]?.DeepClone();
        // The icon the app draws a space with (FaIcon) is the icon chosen for it when there is one.
        if (!string.IsNullOrEmpty((string)sp["Icon"])) o["FaIcon"] = (string)sp["Icon"];
        o["TaskHash"] = $"{sp.ToJsonString().GetHashCode():x8}";
        o["Access"] = CanManage(sp, me) ? "Write" : "Read";
        if ((string)sp["Kind"] == "SavedSearch")
        {
            DateTimeOffset.TryParse((string)sp["LastSeenDate"], out var seen);
            var found = SpaceContent((string)sp["TaskUID"]).Select(S.Node).ToList();
            o["NewItemsCount"] = found.Count(n => DateTimeOffset.TryParse((string)n["Timestamp"], out var t) && t > seen);
            o["LastUpdateDate"] = found.Select(n => (string)n["Timestamp"]).DefaultIfEmpty(null).Max();
        }
        return o;
    }

    static JsonObject SpaceNode(JsonObject sp)
    {
        lock (S.Gate)
            return new JsonObject
            {
                ["UID"] = (string)sp["TaskUID"], ["Type"] = "_Space", ["DisplayName"] = (string)sp["DisplayName"], ["Description"] = (string)sp["Description"],
                ["Icon"] = (string)sp["Icon"], ["Image"] = (string)sp["Image"], ["Kind"] = (string)sp["Kind"], ["Timestamp"] = (string)sp["LastSeenDate"] ?? Store.Now()
            };
    }

    static JsonObject SpacesMetadata(User me, Func<JsonObject, bool> which)
    {
        lock (S.Gate)
        {
            var mine = S.Spaces.Values.Where(sp => CanSee(sp, me) && which(sp)).ToList();
            return new JsonObject
            {
                ["DataConnectorTasks"] = TasksOut("DataConnector"), ["LocalFolderSpacesTasks"] = new JsonArray(), ["EmailArchiveSpacesTasks"] = TasksOut("EmailArchive"),
                ["UserDefinedSpacesTasks"] = new JsonArray(mine.Where(sp => (string)sp["Kind"] == "UserDefined").Select(sp => (JsonNode)SpaceOut(sp, me)).ToArray()),
                ["SavedSearchSpaces"] = new JsonArray(mine.Where(sp => (string)sp["Kind"] == "SavedSearch").Select(sp => (JsonNode)SpaceOut(sp, me)).ToArray())
            };
        }
    }

    /// <summary>The workspace's tasks of a kind (DataConnector or EmailArchive) as the client reads them, each with a hash of its state.</summary>
    static JsonArray TasksOut(string kind) => new(S.Tasks.Values.Where(t => (string)t["Kind"] == kind).Select(t =>
    {
        var o = t.DeepClone().AsObject();
        o.Remove("Kind");
        o["TaskHash"] = $"{t.ToJsonString().GetHashCode():x8}";
        return (JsonNode)o;
    }).ToArray());

    static string CreateSpace(User me, JsonNode body, string kind)
    {
        var uid = Store.NewUID();
        var sp = new JsonObject
        {
            ["TaskUID"] = uid, ["Kind"] = kind, ["DisplayName"] = Str(body, "DisplayName") ?? "New space", ["Description"] = Str(body, "Description") ?? "",
            ["Icon"] = Str(body, "Icon") ?? "", ["FaIcon"] = Str(body, "FaIcon") ?? "", ["Image"] = Str(body, "Image") ?? "",
            ["IsSharedSpace"] = (bool?)body?["IsSharedSpace"] ?? false, ["Owner"] = me.UID, ["Members"] = new JsonArray(me.UID), ["Admins"] = new JsonArray(me.UID),
            ["Content"] = new JsonArray()
        };
        if (kind == "SavedSearch") { sp["SavedSearchRequest"] = Str(body, "SavedSearchRequest") ?? "{}"; sp["LastSeenDate"] = Store.Now(); }
        lock (S.Gate) { S.Spaces[uid] = sp; SpacesChanged(sp); }
        return uid;
    }

    static IResult UpdateSpace(HttpContext ctx, string uid, string kind, JsonNode body)
    {
        if (Visible(ctx, uid, kind) is not { } sp) return Results.NotFound();
        if (!CanManage(sp, Me(ctx))) return Results.StatusCode(403);
        lock (S.Gate)
            foreach (var k in new[] { "DisplayName", "Description", "Icon", "FaIcon", "Image", "IsSharedSpace", "SavedSearchRequest" })
                if (body is JsonObject b && b.ContainsKey(k)) sp[k] = b[k]?.DeepClone();
        lock (S.Gate) SpacesChanged(sp);
        return Results.Ok();
    }
}
