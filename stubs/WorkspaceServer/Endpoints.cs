// Stand-in for the workspace server: maps every /api area; shared helpers for the handlers.
using System.Text.Json.Nodes;

namespace WorkspaceServer;

public static partial class Endpoints
{
    static Store S;

    public static void MapAll(RouteGroupBuilder api, Store store)
    {
        S = store;
        var open = api.MapGroup("");
        var auth = api.MapGroup("").AddEndpointFilter(async (c, next) =>
            Auth.UserOf(c.HttpContext, S) == null ? Results.Unauthorized() : await next(c));
        var admin = api.MapGroup("").AddEndpointFilter(async (c, next) =>
            Auth.UserOf(c.HttpContext, S) is not { } u ? Results.Unauthorized() : !u.IsAdmin ? Results.StatusCode(403) : await next(c));
        // Error texts go out as plain text, as the client reads them (src/API/Endpoints.md), not as JSON strings.
        api.AddEndpointFilter(async (c, next) =>
        {
            var result = await next(c);
            return result is IValueHttpResult { Value: string text } and IStatusCodeHttpResult { StatusCode: >= 400 and var code } ? Results.Text(text, "text/plain", statusCode: code) : result;
        });
        MapLogin(open, auth);
        MapUser(open, auth, admin);
        MapGraph(open, auth);
        MapSearch(auth);
        MapSpaces(auth);
        MapCalendar(auth);
        MapNotes(auth);
        MapChats(auth);
        MapContacts(auth);
        MapGroups(auth);
        MapDesktop(open, auth);
        MapDesktopShell(open, auth);
        MapFiles(open, auth);
        MapMisc(open, auth, admin);
        MapAdmin(auth, admin);
    }

    static User Me(HttpContext ctx) => Auth.UserOf(ctx, S);

    static async Task<JsonNode> Body(HttpContext ctx)
    {
        try
        {
            using var r = new StreamReader(ctx.Request.Body);
            var text = await r.ReadToEndAsync();
            return string.IsNullOrWhiteSpace(text) ? null : JsonNode.Parse(text);
        }
        catch (System.Text.Json.JsonException) { return null; }
    }

    /// <summary>JSON answer as the client's Newtonsoft reader expects it (names as they are).</summary>
    internal static readonly System.Text.Json.JsonSerializerOptions Relaxed = new() { Encoder = System.Text.Encodings.Web.JavaScriptEncoder.UnsafeRelaxedJsonEscaping };
    static IResult Json(JsonNode n) => Results.Content(n?.ToJsonString(Relaxed) ?? "null", "application/json");
    static IResult Json(string s) => Results.Content(JsonValue.Create(s).ToJsonString(), "application/json");
    static IResult Json(bool b) => Results.Content(b ? "true" : "false", "application/json");
    static IResult Json(long n) => Results.Content(n.ToString(), "application/json");
    static IResult Text(string s) => Results.Content(s ?? "", "text/plain");

    static void NoStore(HttpContext ctx) => ctx.Response.Headers.CacheControl = "no-store";

    static JsonArray Arr(IEnumerable<JsonNode> items) => new(items.Select(i => i?.DeepClone()).ToArray());
    static JsonArray Strs(IEnumerable<string> items) => new(items.Select(i => (JsonNode)JsonValue.Create(i)).ToArray());
    static string Str(JsonNode n, string key) => n is JsonObject o && o[key] is JsonValue v ? v.ToString() : null;

    /// <summary>A node as the client reads it (a copy, so callers can't change the store).</summary>
    static JsonObject Out(JsonObject n) => n?.DeepClone().AsObject();
}
