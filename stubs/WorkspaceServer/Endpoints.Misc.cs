// Stand-in for the workspace server: workspace settings (UI settings, schemas, first-run setup, name and logo) and the rest.
using System.Text.Json;
using System.Text.Json.Nodes;

namespace WorkspaceServer;

public static partial class Endpoints
{
    static void MapMisc(RouteGroupBuilder open, RouteGroupBuilder auth, RouteGroupBuilder admin)
    {
        // The interface settings: what this server offers, the workspace's admin choices (settings.UI) and the user's own.
        auth.MapGet("/ui/settings", (HttpContext ctx) =>
        {
            var me = Me(ctx);
            lock (S.Gate)
            {
                var o = new JsonObject
                {
                    ["ServerVersion"] = "stand-in", ["DaysSinceInstall"] = (int)(DateTimeOffset.UtcNow - (DateTimeOffset.TryParse((string)S.Settings["InstalledAt"], out var at) ? at : DateTimeOffset.UtcNow)).TotalDays,
                    ["UserGuideLink"] = "", ["UserContactUID"] = S.OfType("_Contact").FirstOrDefault(c => string.Equals((string)c["Email"], me.Email, StringComparison.OrdinalIgnoreCase))?["UID"]?.ToString(),
                    ["UserLanguage"] = (string)me.Preferences["Language"], ["Features"] = new JsonObject { ["FileContentExtraction"] = false },
                    ["EnableCalendar"] = true, ["EnableComments"] = true, ["EnableContacts"] = true, ["EnableGraph"] = true, ["EnableNotes"] = true, ["EnableObsolete"] = true,
                    ["EnableSharing"] = true, ["EnableTeams"] = true, ["EnableInbox"] = true, ["EnableApps"] = false, ["EnableClipboard"] = true, ["EnableGuestAccount"] = false,
                    ["HasChatAI"] = true, ["HasSchemas"] = true, ["HasVectorSearch"] = false, ["HasMessages"] = S.OfType("_Message").Count > 0, ["HasTickets"] = S.OfType("_Ticket").Count > 0,
                    ["SelectedAIAssistantTemplate"] = S.Assistants.TryGetValue((string)S.Settings["DefaultAssistant"] ?? "", out var a) ? AssistantOut(a) : S.Assistants.Values.Select(AssistantOut).FirstOrDefault(),
                    // Until the user arranges them, the home view shows every panel (the members of HomeViewElementType).
                    ["RecentHomeViewPreferences"] = me.Preferences["desktop-recent-home-view"]?.DeepClone()
                        ?? new JsonArray(new[] { "RecentProjectFiles", "RecentActivityInbox", "RecentActivityFeeds", "RecentActivityCalendar" }.Select(t => (JsonNode)new JsonObject { ["Type"] = t }).ToArray())
                };
                foreach (var (k, v) in S.Settings["UI"] as JsonObject ?? new JsonObject()) o[k] = v?.DeepClone();
                // Admin options named like a setting switch it (e.g. EnableComments = false).
                foreach (var opt in (S.Settings["Options"] as JsonArray ?? new JsonArray()).OfType<JsonObject>())
                    if ((string)opt["Name"] is { } name && o.ContainsKey(name))
                        o[name] = bool.TryParse((string)opt["Value"], out var on) ? on : (JsonNode)(string)opt["Value"];
                return Json(o);
            }
        });

        // Schemas are read off the graph itself: each node type with the fields its nodes carry, and each edge type.
        auth.MapGet("/schemas/all", () =>
        {
            lock (S.Gate)
            {
                var nodes = S.Nodes.Values.GroupBy(n => (string)n["Type"]).OrderBy(g => g.Key).Select(g => (JsonNode)new JsonObject
                {
                    ["Name"] = g.Key,
                    ["Fields"] = new JsonArray(g.SelectMany(n => n.Where(kv => kv.Key is not ("UID" or "Type" or "Timestamp")).Select(kv => (kv.Key, FieldType(kv.Value))))
                        .GroupBy(f => f.Key).Select(f => (JsonNode)new JsonObject { ["Name"] = f.Key, ["Type"] = f.First().Item2 }).ToArray())
                });
                var edges = S.Edges.Select(e => e.Type).Distinct().OrderBy(t => t).Select(t => (JsonNode)new JsonObject { ["Name"] = t, ["Fields"] = new JsonArray() });
                return Json(new JsonObject { ["Nodes"] = new JsonArray(nodes.ToArray()), ["Edges"] = new JsonArray(edges.ToArray()), ["Styles"] = new JsonArray() });
            }
        });

        // Custom code endpoints are code the workspace's admins write on the server; none are defined here.
        auth.MapPost("/endpoints/{**path}", (string path) => Results.NotFound($"No endpoint named {path} is defined on this stand-in server."));

        // Vector (AI) search is off unless an admin turns it on; no index for it is built here either way.
        auth.MapGet("/ai-search/settings", () => { lock (S.Gate) return Json(new JsonObject { ["Enabled"] = (bool?)S.Settings["AISearchEnabled"] ?? false }); });
        admin.MapPost("/ai-search/settings", async (HttpContext ctx) => { var b = await Body(ctx); lock (S.Gate) S.Settings["AISearchEnabled"] = (bool?)b?["Enabled"] ?? false; return Results.Ok(); });
        // Counts of server events ("files/uploaded", "search/queries", "nodes/changed") per time bucket since a time.
        auth.MapGet("/maintenance/event-counter/{**key}", (string key, long? since, int? buckets) =>
        {
            long from = since ?? DateTimeOffset.UtcNow.AddDays(-1).ToUnixTimeMilliseconds(), to = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
            int n = Math.Clamp(buckets ?? 100, 1, 1000);
            var width = Math.Max(1, (to - from) / n);
            List<long> times;
            lock (EventLog) times = EventLog.TryGetValue(key ?? "", out var l) ? l.ToList() : new();
            return Json(new JsonArray(Enumerable.Range(0, n).Select(i => (JsonNode)new JsonArray(from + i * width, times.Count(t => t >= from + i * width && t < from + (i + 1) * width))).ToArray()));
        });

        auth.MapGet("/graph/encrypted", () => Json(false));
        // The notices of the outside packages this server uses: none beyond the .NET runtime.
        auth.MapGet("/graph/licenses", () => Json(new JsonArray()));
        // Admin options of the interface (a SettingsHolder).
        auth.MapGet("/ui/options", () => { lock (S.Gate) return Json(new JsonObject { ["Settings"] = S.Settings["Options"]?.DeepClone() ?? new JsonArray() }); });
        admin.MapPost("/ui/options", async (HttpContext ctx) =>
        {
            var b = await Body(ctx);
            lock (S.Gate) S.Settings["Options"] = (b?["Settings"] ?? b?["Items"])?.DeepClone() ?? new JsonArray();
            Socket.Send("ServerWide", "options");
            return Results.Ok();
        });
        // Tips are shown once: the server remembers which ones each user has seen; none are queued here beyond that.
        auth.MapGet("/ui/tips", () => Json(new JsonArray()));
        auth.MapPost("/ui/tips/{tip}", (HttpContext ctx, string tip) => { lock (S.Gate) Me(ctx).Storage["tip-viewed:" + tip] = "true"; return Results.Ok(); });
        auth.MapPost("/signals/{signal}", (string signal, int? count) => { Count("signal:" + signal, count ?? 1); return Results.Ok(); });
        auth.MapPost("/signals/opened/{nodeType}", (string nodeType) => { Count("opened:" + nodeType, 1); return Results.Ok(); });

        // The about view: this server's threads, and its legal pages (the product's own texts can't be had here).
        admin.MapGet("/graph/dump-threads", () => Json(new JsonArray(System.Diagnostics.Process.GetCurrentProcess().Threads.Cast<System.Diagnostics.ProcessThread>()
            .Select(t => (JsonNode)new JsonObject { ["ManagedThreadId"] = t.Id, ["Name"] = "", ["State"] = t.ThreadState.ToString(), ["StackFrames"] = new JsonArray() }).ToArray())));
        auth.MapGet("/graph/{page}", (string page) => page is "eula" or "terms-of-service" or "privacy-policy"
            ? Results.Text($"<h1>{System.Net.WebUtility.HtmlEncode(page)}</h1><p>This workspace runs on a stand-in server; it has no {System.Net.WebUtility.HtmlEncode(page.Replace('-', ' '))} text.</p>", "text/html")
            : Results.NotFound());
        // The graph lives in memory only: storing has nothing to write.
        admin.MapPost("/graph/store", () => Results.Ok());
        admin.MapPost("/graph/stopandstore", () => Results.Ok());

        // Company facts come from the organizations in the graph (by domain).
        auth.MapGet("/metadata/company/{domain}", (string domain) =>
            S.OfType("_Organization").FirstOrDefault(o => string.Equals((string)o["Domain"], domain, StringComparison.OrdinalIgnoreCase)) is { } o
                ? Json(new JsonObject { ["name"] = (string)o["Name"], ["domain"] = (string)o["Domain"], ["logo"] = $"metadata/company/{domain}/logo" })
                : Results.NotFound());
        open.MapGet("/metadata/company/{domain}/logo", () => Results.Bytes(Placeholder.Png, "image/png"));

        // Folders are _Folder nodes; a file or subfolder points to its folder by a _ParentFolder edge (the folder back by HasFile / HasSubfolder).
        auth.MapGet("/folders/{uid}/subfolders", (string uid) => S.Node(uid) is { } f && (string)f["Type"] == "_Folder" ? Json(new JsonArray(Subfolders(uid).Select(x => (JsonNode)FolderOut(x, false)).ToArray())) : Results.NotFound());
        auth.MapGet("/folders/{uid}/tree", (string uid) => S.Node(uid) is { } f && (string)f["Type"] == "_Folder" ? Json(new JsonObject { ["Folder"] = FolderOut(f, true) }) : Results.NotFound());
        auth.MapGet("/folders/{uid}/path", (string uid, string root) =>
        {
            if (S.Node(uid) is not { } f || (string)f["Type"] != "_Folder") return Results.NotFound();
            var path = new List<JsonObject> { f };
            for (var at = f; at != null && (string)at["UID"] != root && path.Count < 64;)
            {
                at = ParentFolder((string)at["UID"]);
                if (at != null) path.Insert(0, at);
            }
            return Json(new JsonArray(path.Select(x => (JsonNode)FolderOut(x, false)).ToArray()));
        });

        // Data connectors, scheduled tasks, outside sign-ins and model indexes need services that don't run here;
        // a run of a seeded task has nothing new to bring in.
        const string NoConnectors = "Connecting outside data sources is not available on this stand-in server.";
        auth.MapGet("/datasources/can-connect-more", () => Json(false));
        auth.MapPost("/datasources/connect/{type}", () => Results.BadRequest(NoConnectors));
        auth.MapDelete("/datasources/connect/{type}", () => Results.NotFound());
        auth.MapDelete("/datasources/tasks/{uid}", () => Results.NotFound());
        auth.MapPost("/datasources/tasks/{uid}/run", (string uid) => S.Tasks.ContainsKey(uid) ? Results.Ok() : Results.NotFound());
        // Settings travel as a list of options (name, value, type); a task's settings are kept as name and value, the way the seeded tasks hold them.
        auth.MapPut("/datasources/tasks/{uid}/settings", async (HttpContext ctx, string uid) =>
        {
            var body = await Body(ctx);
            lock (S.Gate)
            {
                if (!S.Tasks.TryGetValue(uid, out var task)) return Results.NotFound();
                task["Settings"] = new JsonArray((body?["Settings"] as JsonArray ?? new JsonArray()).OfType<JsonObject>()
                    .Select(x => (JsonNode)new JsonObject { ["Name"] = Str(x, "Name"), ["Value"] = Str(x, "Value") }).ToArray());
                return Results.Ok();
            }
        });
        auth.MapPost("/datasources/tasks", () => Results.BadRequest(NoConnectors));
        auth.MapPost("/datasources/pst/refresh", () => Results.Ok());
        // The options of a task type (name, default value, type) are the workspace's settings.TaskTypeSettings; a type not there has none.
        auth.MapGet("/datasources/types/{type}/settings", (string type) =>
        {
            lock (S.Gate) return Json(new JsonObject { ["Settings"] = S.Settings["TaskTypeSettings"]?[type]?.DeepClone() ?? new JsonArray() });
        });
        // An empty answer means valid; otherwise the first option whose value does not fit its type.
        auth.MapPost("/datasources/types/{type}/validate", async (HttpContext ctx) =>
        {
            var bad = ((await Body(ctx))?["Settings"] as JsonArray ?? new JsonArray()).OfType<JsonObject>().FirstOrDefault(x => Str(x, "Type") switch
            {
                "int" => !int.TryParse(Str(x, "Value"), out _),
                "bool" => Str(x, "Value") is not ("true" or "false"),
                _ => false
            });
            return Json(bad == null ? "" : $"{Str(bad, "Name")} must be {(Str(bad, "Type") == "int" ? "a whole number" : "true or false")}");
        });
        // The mail account to write about a node with: the one the node's mail is in, else the first the user may send from; null when there is none.
        auth.MapGet("/datasources/email-task/{uid}", (HttpContext ctx, string uid) => Json((JsonNode)(string)(MailTask(uid) ?? SenderTask(Me(ctx)))?["TaskUID"]));
        auth.MapPost("/datasources/rss", () => Results.BadRequest(NoConnectors));
        auth.MapPut("/datasources/rss/{uid}", () => Results.NotFound());
        auth.MapGet("/scheduling/tasks/{uid}/settings", () => Results.NotFound());
        auth.MapGet("/scheduling/types/{type}/settings", () => Json(new JsonObject { ["Settings"] = new JsonArray() }));
        auth.MapPost("/scheduling/tasks", () => Results.BadRequest(NoConnectors));
        auth.MapPost("/scheduling/tasks/{uid}/run", (string uid) => S.Tasks.ContainsKey(uid) ? Results.Ok() : Results.NotFound());
        auth.MapGet("/scheduling/folders/defaults", () => Json(new JsonArray()));
        auth.MapPost("/scheduling/folders", () => Results.BadRequest("Folders on a computer can only be synced by the desktop app."));
        auth.MapPost("/scheduling/folders/remove", () => Results.Ok());
        auth.MapPost("/scheduling/folders/sync", () => Results.Ok());
        auth.MapGet("/oauth/url/{uid}", () => Results.BadRequest(NoConnectors));
        auth.MapGet("/oauth/url/type/{type}", () => Results.BadRequest(NoConnectors));
        auth.MapGet("/oauth/start/{service}", () => Results.BadRequest(NoConnectors));
        auth.MapGet("/indexes/{type}", () => Json(new JsonArray()));
        auth.MapGet("/indexes/similarity/{nodeType}", () => Json(new JsonArray()));
        admin.MapPost("/indexes/extraction/pause", (int? minutes) => { lock (S.Gate) S.Settings["ExtractionPausedUntil"] = DateTimeOffset.UtcNow.AddMinutes(minutes ?? 60).ToString("o"); return Results.Ok(); });
        admin.MapPost("/indexes/extraction/resume", () => { lock (S.Gate) S.Settings.Remove("ExtractionPausedUntil"); return Results.Ok(); });
        auth.MapGet("/nlp/entities", () => Json(new JsonArray()));
        auth.MapGet("/nlp/pipelines", () => Json(new JsonArray()));
        auth.MapGet("/nlp/linking", () => Json(new JsonArray()));
        // Abbreviations are _Abbreviation nodes.
        auth.MapDelete("/nlp/abbreviations", (string description) =>
        {
            foreach (var a in S.OfType("_Abbreviation").Where(a => (string)a["Description"] == description).ToList()) S.DeleteNode((string)a["UID"]);
            return Results.Ok();
        });
        auth.MapPost("/nlp/abbreviations/merge/{uid}", async (HttpContext ctx, string uid) =>
        {
            if (S.Node(uid) is not { } into || (string)into["Type"] != "_Abbreviation") return Results.NotFound();
            foreach (var other in Uids(await Body(ctx)).Where(o => o != uid && (string)S.Node(o)?["Type"] == "_Abbreviation"))
            {
                foreach (var e in S.EdgesOf(other)) S.Link(uid, e.To, e.Type);
                S.DeleteNode(other);
            }
            return Results.Ok();
        });

        auth.MapGet("/oobe/completed", () => { lock (S.Gate) return Json((bool?)S.Settings["OOBECompleted"] ?? false); });
        admin.MapPost("/oobe/completed", () => { lock (S.Gate) S.Settings["OOBECompleted"] = true; return Results.Ok(); });
        // Sign-up requests wait for an admin; nothing is mailed from here.
        open.MapPost("/oobe/sign-up", async (HttpContext ctx) =>
        {
            var b = await Body(ctx);
            if (string.IsNullOrWhiteSpace(Str(b, "Email"))) return Results.BadRequest("An email address is needed.");
            var name = Store.NewUID();
            lock (S.Gate)
            {
                var list = (S.Settings["SignUpRequests"] ??= new JsonObject()).AsObject();
                list[name] = new JsonObject { ["FirstName"] = Str(b, "FirstName"), ["LastName"] = Str(b, "LastName"), ["Email"] = Str(b, "Email"), ["Invited"] = false };
            }
            return Text(name);
        });
        open.MapPost("/oobe/sign-up/invite", (string name) =>
        {
            lock (S.Gate)
            {
                if (S.Settings["SignUpRequests"]?[name ?? ""] is not JsonObject r) return Results.NotFound("No such sign-up request.");
                r["Invited"] = true;
                return Text($"An invitation for {(string)r["Email"]} is waiting for an admin.");
            }
        });

        admin.MapPost("/oobe/invite", async (HttpContext ctx) =>
        {
            var b = await Body(ctx);
            var email = Str(b, "Email");
            if (string.IsNullOrWhiteSpace(email)) return Results.BadRequest("An email address is needed.");
            lock (S.Gate)
            {
                if (S.FindUser(email) != null) return Results.Conflict("A user with this email exists.");
                var list = (S.Settings["Invitations"] ??= new JsonObject()).AsObject();
                list[email] = new JsonObject { ["FirstName"] = Str(b, "FirstName"), ["LastName"] = Str(b, "LastName"), ["Email"] = email };
            }
            return Text(email);
        });
        admin.MapPost("/graph/app-name", (string name) =>
        {
            if (string.IsNullOrWhiteSpace(name)) return Results.BadRequest("The name can't be empty.");
            lock (S.Gate) S.Settings["AppName"] = name.Trim();
            Socket.Send("ServerWide", "app-name");
            return Results.Ok();
        });
        admin.MapPost("/graph/logo", async (HttpContext ctx) =>
        {
            if (!ctx.Request.HasFormContentType) return Results.BadRequest("Send the logo as a form field named file.");
            var form = await ctx.Request.ReadFormAsync();
            var file = form.Files["file"] ?? form.Files.FirstOrDefault();
            if (file == null) return Results.BadRequest("No file.");
            using var ms = new MemoryStream();
            await file.CopyToAsync(ms);
            S.Logo = new StoredFile { Name = file.FileName, ContentType = string.IsNullOrEmpty(file.ContentType) ? "image/svg+xml" : file.ContentType, Data = ms.ToArray() };
            Socket.Send("ServerWide", "logo");
            return Results.Ok();
        });
    }

    static List<JsonObject> Subfolders(string uid) => FolderChildren(uid).Where(n => (string)n["Type"] == "_Folder").OrderBy(Store.Label).ToList();

    /// <summary>The folder a file or folder is in: the end of its _ParentFolder edge.</summary>
    static JsonObject ParentFolder(string uid) => S.Neighbors(uid, new[] { "_Folder" }, new[] { "_ParentFolder" }).FirstOrDefault();

    /// <summary>What a folder holds directly: the nodes whose _ParentFolder edge ends at it, and those it reaches by HasFile / HasSubfolder.</summary>
    static List<JsonObject> FolderChildren(string uid)
    {
        lock (S.Gate)
            return S.Edges.Where(e => e.To == uid && e.Type == "_ParentFolder").Select(e => e.From)
                .Concat(S.Edges.Where(e => e.From == uid && e.Type is "HasFile" or "HasSubfolder").Select(e => e.To))
                .Distinct().Select(u => S.Nodes.GetValueOrDefault(u)).Where(n => n != null).ToList();
    }

    /// <summary>The UIDs a folder holds, with recursive also those its subfolders hold, all the way down.</summary>
    static HashSet<string> FolderContent(string uid, bool recursive)
    {
        var found = new HashSet<string>();
        var seen = new HashSet<string> { uid };
        var queue = new Queue<string>(new[] { uid });
        while (queue.Count > 0)
            foreach (var n in FolderChildren(queue.Dequeue()))
            {
                var child = (string)n["UID"];
                found.Add(child);
                if (recursive && (string)n["Type"] == "_Folder" && seen.Add(child)) queue.Enqueue(child);
            }
        return found;
    }

    static JsonObject FolderOut(JsonObject f, bool deep)
    {
        var uid = (string)f["UID"];
        var subs = Subfolders(uid);
        var toRoot = new List<string>();
        for (var at = ParentFolder(uid); at != null && toRoot.Count < 64; at = ParentFolder((string)at["UID"]))
            toRoot.Add((string)at["UID"]);
        return new JsonObject
        {
            ["UID"] = uid, ["DisplayName"] = (string)f["FolderName"] ?? (string)f["Name"], ["FolderType"] = null, ["HasSubfolders"] = subs.Count > 0,
            ["ToRoot"] = Strs(toRoot), ["Subfolders"] = deep ? new JsonArray(subs.Select(x => (JsonNode)FolderOut(x, true)).ToArray()) : null
        };
    }

    static readonly Dictionary<string, List<long>> EventLog = new();

    internal static void Happened(string key)
    {
        lock (EventLog) (EventLog.TryGetValue(key, out var l) ? l : EventLog[key] = new()).Add(DateTimeOffset.UtcNow.ToUnixTimeMilliseconds());
    }

    static void Count(string key, int by)
    {
        lock (S.Gate)
        {
            var counts = (S.Settings["Counters"] ??= new JsonObject()).AsObject();
            counts[key] = ((int?)counts[key] ?? 0) + by;
        }
    }

    static string FieldType(JsonNode v) => v switch
    {
        JsonArray => "string[]",
        JsonObject => "object",
        JsonValue x when x.GetValueKind() is JsonValueKind.True or JsonValueKind.False => "bool",
        JsonValue x when x.GetValueKind() == JsonValueKind.Number => "number",
        JsonValue x when x.TryGetValue<string>(out var s) && DateTimeOffset.TryParse(s, out _) && s.Contains('T') => "time",
        _ => "string"
    };
}
