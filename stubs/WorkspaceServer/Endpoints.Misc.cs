// Stand-in for the workspace server: workspace settings (UI settings, schemas, first-run setup, name and logo) and the rest.
using System.Text.Json;
using System.Text.Json.Nodes;

namespace WorkspaceServer;

public static partial class Endpoints
{
    static void MapMisc(RouteGroupBuilder open, RouteGroupBuilder auth, RouteGroupBuilder admin)
    {
        auth.MapGet("/ui/settings", () => { lock (S.Gate) return Json(S.Settings["UI"] ?? new JsonObject()); });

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
            return Results.Ok();
        });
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
