// Stand-in for the workspace server: AI chats and assistants. No language model runs here, so each reply says so.
using System.Text.Json.Nodes;

namespace WorkspaceServer;

public static partial class Endpoints
{
    const string NoModelReply = "No AI model runs on this stand-in server, so this message can't be answered here.";

    static void MapChats(RouteGroupBuilder auth)
    {
        auth.MapGet("/chatai/chats", (HttpContext ctx, int? count, int? skip) =>
        {
            lock (S.Gate)
                return Json(Arr(S.Chats.Values.Where(c => (string)c["Owner"] == Me(ctx).UID).OrderByDescending(c => (string)c["Time"])
                    .Skip(skip ?? 0).Take(count ?? 20).Select(ChatOut)));
        });
        auth.MapPost("/chatai/chats", (HttpContext ctx, string assistant) => Json(ChatOut(NewChat(Me(ctx), assistant, new List<string>(), null))));
        auth.MapPost("/chatai/chats/with-nodes", async (HttpContext ctx, string assistant) =>
            Json(ChatOut(NewChat(Me(ctx), assistant, Uids(await Body(ctx)), null))));
        auth.MapPost("/chatai/chats/prompt-on-nodes", async (HttpContext ctx, string assistant) =>
        {
            var b = await Body(ctx);
            var chat = NewChat(Me(ctx), assistant, Uids(b?["Nodes"]), null);
            Ask(Me(ctx), chat, Str(b, "Prompt") ?? "", true);
            return Json(ChatOut(chat));
        });
        auth.MapPost("/chatai/chats/summarize", async (HttpContext ctx, string assistant) =>
        {
            var b = await Body(ctx);
            var nodes = Uids(b?["Nodes"]);
            var chat = NewChat(Me(ctx), assistant, nodes, Str(b, "Title"));
            Ask(Me(ctx), chat, "Summarize " + string.Join(", ", nodes.Select(S.Node).Where(n => n != null).Select(Store.Label)), true);
            return Json(ChatOut(chat));
        });
        auth.MapDelete("/chatai/chats/{uid}", (HttpContext ctx, string uid) =>
        {
            if (Chat(ctx, uid) is null) return Results.NotFound();
            lock (S.Gate) S.Chats.Remove(uid);
            return Results.Ok();
        });
        auth.MapPost("/chatai/chats/{uid}/cancel", (HttpContext ctx, string uid) => Chat(ctx, uid) is null ? Results.NotFound() : Results.Ok());
        auth.MapPost("/chatai/chats/{uid}/assistant", (HttpContext ctx, string uid, string assistant) =>
        {
            if (Chat(ctx, uid) is not { } c) return Results.NotFound();
            lock (S.Gate) c["Assistant"] = assistant;
            return Results.Ok();
        });
        auth.MapGet("/chatai/chats/{uid}/messages", (HttpContext ctx, string uid) =>
        {
            if (Chat(ctx, uid) is not { } c) return Results.NotFound();
            lock (S.Gate) return Json(c["Messages"]?.DeepClone() ?? new JsonArray());
        });
        auth.MapPost("/chatai/chats/{uid}/messages", async (HttpContext ctx, string uid, bool? addToHistory) =>
        {
            if (Chat(ctx, uid) is not { } c) return Results.NotFound();
            var b = await Body(ctx);
            var text = b is JsonValue v && v.TryGetValue<string>(out var t) ? t : Str(b, "Text") ?? "";
            return Json(Ask(Me(ctx), c, text, addToHistory ?? true));
        });
        auth.MapPost("/chatai/chats/{uid}/draft-email", (HttpContext ctx, string uid) =>
        {
            if (Chat(ctx, uid) is not { } c) return Results.NotFound();
            Reply(c, NoModelReply, true);
            return Results.Ok();
        });

        auth.MapGet("/chatai/assistants", () => { lock (S.Gate) return Json(Arr(S.Assistants.Values.Select(AssistantOut))); });
        admin(auth).MapPost("/chatai/assistants", async (HttpContext ctx) =>
        {
            var b = await Body(ctx) as JsonObject ?? new JsonObject();
            var a = new JsonObject { ["UID"] = Store.NewUID() };
            foreach (var k in new[] { "Name", "Image", "PromptChat", "PromptQA", "Temperature" }) a[k] = b[k]?.DeepClone();
            lock (S.Gate) S.Assistants[(string)a["UID"]] = a;
            return Json(AssistantOut(a));
        });
        admin(auth).MapPut("/chatai/assistants/{uid}", async (string uid, HttpContext ctx) =>
        {
            var b = await Body(ctx) as JsonObject ?? new JsonObject();
            lock (S.Gate)
            {
                if (!S.Assistants.TryGetValue(uid, out var a)) return Results.NotFound();
                foreach (var k in new[] { "Name", "Image", "PromptChat", "PromptQA", "Temperature" }) if (b.ContainsKey(k)) a[k] = b[k]?.DeepClone();
            }
            return Results.Ok();
        });
        admin(auth).MapDelete("/chatai/assistants/{uid}", (string uid) => { lock (S.Gate) return S.Assistants.Remove(uid) ? Results.Ok() : Results.NotFound(); });
        admin(auth).MapPut("/chatai/assistants/{uid}/sources", async (string uid, HttpContext ctx) =>
        {
            var spaces = Uids(await Body(ctx));
            lock (S.Gate)
            {
                if (!S.Assistants.TryGetValue(uid, out var a)) return Results.NotFound();
                a["Sources"] = Strs(spaces);
            }
            return Results.Ok();
        });
        admin(auth).MapPost("/chatai/assistants/default/{uid}", (string uid) =>
        {
            lock (S.Gate)
            {
                if (!S.Assistants.ContainsKey(uid)) return Results.NotFound();
                S.Settings["DefaultAssistant"] = uid;
            }
            return Results.Ok();
        });
        // There is no model to run or download.
        auth.MapGet("/chatai/model/state", () => Json(new JsonObject { ["State"] = "NotRunning" }));
        auth.MapPost("/chatai/model/download", () => Results.BadRequest("No AI model can be downloaded on this stand-in server."));
    }

    static RouteGroupBuilder admin(RouteGroupBuilder auth) => auth.MapGroup("").AddEndpointFilter(async (c, next) => Me(c.HttpContext).IsAdmin ? await next(c) : Results.StatusCode(403));

    static List<string> Uids(JsonNode n) => (n as JsonArray)?.Select(x => (string)x).Where(x => x != null).ToList() ?? new();

    static JsonObject Chat(HttpContext ctx, string uid)
    {
        lock (S.Gate) return S.Chats.TryGetValue(uid ?? "", out var c) && (string)c["Owner"] == Me(ctx).UID ? c : null;
    }

    static JsonObject NewChat(User me, string assistant, List<string> about, string name)
    {
        lock (S.Gate)
        {
            assistant = !string.IsNullOrEmpty(assistant) && S.Assistants.ContainsKey(assistant) ? assistant : (string)S.Settings["DefaultAssistant"] ?? S.Assistants.Keys.FirstOrDefault();
            var c = new JsonObject
            {
                ["UID"] = Store.NewUID(), ["Name"] = name ?? (about.Count > 0 ? string.Join(", ", about.Select(S.Node).Where(n => n != null).Select(Store.Label)) : "New chat"),
                ["Time"] = Store.Now(), ["Owner"] = me.UID, ["Assistant"] = assistant, ["ChattingAbout"] = Strs(about), ["Messages"] = new JsonArray()
            };
            S.Chats[(string)c["UID"]] = c;
            return c;
        }
    }

    /// <summary>Stores the user's message and the stand-in's reply; the reply is also streamed on the socket, then DONE.</summary>
    static string Ask(User me, JsonObject chat, string text, bool addToHistory)
    {
        var uid = Store.NewUID();
        lock (S.Gate)
        {
            if (addToHistory)
                ((JsonArray)chat["Messages"]).Add(new JsonObject { ["UID"] = uid, ["Author"] = me.UID, ["Text"] = text, ["Time"] = Store.Now(), ["ChattingAbout"] = (string)(chat["ChattingAbout"] as JsonArray)?.FirstOrDefault() });
            if (((JsonArray)chat["Messages"]).Count <= 1 && (string)chat["Name"] == "New chat") chat["Name"] = text.Length > 60 ? text[..60] : text;
            chat["Time"] = Store.Now();
        }
        Reply(chat, NoModelReply, addToHistory);
        return uid;
    }

    static void Reply(JsonObject chat, string text, bool store)
    {
        var chatUID = (string)chat["UID"];
        if (store)
            lock (S.Gate)
                ((JsonArray)chat["Messages"]).Add(new JsonObject { ["UID"] = Store.NewUID(), ["Author"] = (string)chat["Assistant"], ["Text"] = text, ["Time"] = Store.Now(), ["ChattingAbout"] = null });
        var owner = (string)chat["Owner"];
        _ = Task.Run(async () =>
        {
            await Task.Delay(200);
            Socket.Send("ChatAI", $"{chatUID}§0§{text}", owner);
            await Task.Delay(50);
            Socket.Send("ChatAI", $"{chatUID}§1§<DONE>", owner);
        });
    }

    static JsonObject ChatOut(JsonObject c)
    {
        lock (S.Gate)
            return new JsonObject
            {
                ["UID"] = (string)c["UID"], ["Name"] = (string)c["Name"], ["Time"] = (string)c["Time"], ["ChattingAbout"] = c["ChattingAbout"]?.DeepClone(),
                ["AIAssistantTemplate"] = S.Assistants.TryGetValue((string)c["Assistant"] ?? "", out var a) ? AssistantOut(a) : null
            };
    }

    static JsonObject AssistantOut(JsonObject a)
    {
        var o = new JsonObject();
        foreach (var k in new[] { "UID", "Name", "Image", "PromptChat", "PromptQA", "Temperature" }) o[k] = a[k]?.DeepClone();
        return o;
    }
}
