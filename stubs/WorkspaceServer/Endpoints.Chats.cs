// Stand-in for the workspace server: AI chats and assistants. No language model runs here: a reply names the workspace items
// whose text holds the question's words (citing them as the chat's references), and an email draft is put together from the request.
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;

namespace WorkspaceServer;

public static partial class Endpoints
{
    /// <summary>The author the client reads an assistant's message by (ChatAIView.AssistantAuthor).</summary>
    const string AssistantAuthor = "ZnXduz9XkWz1qjFAwk8voJ";

    /// <summary>Words of a question that say nothing about what it asks for.</summary>
    static readonly HashSet<string> QuestionWords = new(StringComparer.OrdinalIgnoreCase)
    {
        "what", "which", "who", "whom", "whose", "when", "where", "why", "how", "the", "and", "are", "was", "were", "is", "about", "does", "did",
        "with", "from", "that", "this", "there", "can", "you", "your", "tell", "give", "show", "find", "for", "any", "have", "has", "please", "summarize"
    };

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
        auth.MapPost("/chatai/chats/{uid}/draft-email", async (HttpContext ctx, string uid) =>
        {
            if (Chat(ctx, uid) is not { } c) return Results.NotFound();
            Reply(c, DraftEmail(Me(ctx), await Body(ctx)), true, null, "Chat");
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

    static RouteGroupBuilder admin(RouteGroupBuilder auth) => auth.MapGroup("").AddEndpointFilter(async (c, next) => Me(c.HttpContext).IsAdmin ? await next(c) : Results.Text("Only the workspace's admins can change the assistants.", "text/plain", statusCode: 403));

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
        var (answer, references) = Answer(chat, text);
        Reply(chat, answer, addToHistory, references);
        return uid;
    }

    /// <summary>
    /// The answer to a question: the items (of the chat's nodes, or of the whole workspace) whose text holds most of the question's words,
    /// each with a line of its text around the first word found, cited as [n]; the references map each n to its item.
    /// </summary>
    static (string, JsonObject) Answer(JsonObject chat, string question)
    {
        var words = Regex.Split(question, @"[^\p{L}\p{N}]+").Where(w => w.Length > 2 && !QuestionWords.Contains(w)).Distinct(StringComparer.OrdinalIgnoreCase).ToArray();
        var about = Uids(chat["ChattingAbout"]).Select(S.Node).Where(n => n != null).ToList();
        List<JsonObject> pool;
        lock (S.Gate) pool = about.Count > 0 ? about : S.Nodes.Values.Where(n => (string)n["Type"] != "_SearchQuery").ToList();
        var found = pool.Select(n => (Node: n, Text: NodeText(n)))
            .Select(h => (h.Node, h.Text, Score: words.Sum(w => !h.Text.Contains(w, StringComparison.OrdinalIgnoreCase) ? 0 : Store.Label(h.Node).Contains(w, StringComparison.OrdinalIgnoreCase) ? 2 : 1)))
            .Where(h => h.Score > 0).OrderByDescending(h => h.Score).ThenByDescending(h => (string)h.Node["Timestamp"]).Take(5).ToList();
        // A chat about given items answers from them even when the question names none of its words (e.g. "Summarize ...").
        var fromAbout = found.Count == 0 && about.Count > 0;
        if (fromAbout) found = about.Select(n => (n, NodeText(n), 0)).ToList();
        var named = string.Join(", ", words.Select(w => $"\"{w}\""));
        if (found.Count == 0)
            return (words.Length == 0 ? "Ask about something in the workspace, for example a project, a person or a file." : $"Nothing in the workspace mentions {named}.", null);
        var references = new JsonObject();
        var lines = new List<string> { fromAbout ? "From the items this chat is about:" : $"{found.Count} item{(found.Count == 1 ? "" : "s")} in the workspace mention{(found.Count == 1 ? "s" : "")} {named}:" };
        foreach (var (n, t, _) in found)
        {
            references[(references.Count + 1).ToString()] = new JsonObject { ["UID"] = (string)n["UID"], ["Page"] = 1 };
            // The line quoted is the first text of the item, other than its name, that holds a word of the question.
            var label = Store.Label(n);
            var texts = Regex.Split(Regex.Replace(t, "<[^>]*>", " "), @"\s*\n\s*").Select(x => Regex.Replace(x, @"[\s#*`>_\[\]]+", " ").Trim()).Where(x => x.Length > 0 && !x.Equals(label, StringComparison.OrdinalIgnoreCase)).ToList();
            var quote = texts.Where(x => words.Any(w => x.Contains(w, StringComparison.OrdinalIgnoreCase))).OrderByDescending(x => x.Contains(' ')).FirstOrDefault() ?? texts.FirstOrDefault(x => x.Contains(' ')) ?? "";
            lines.Add($"- **{label}** ({((string)n["Type"]).TrimStart('_')}){(quote.Length == 0 ? "" : ": " + (quote.Length > 140 ? quote[..140] + "..." : quote))} [{references.Count}]");
        }
        return (string.Join("\n", lines), references);
    }

    /// <summary>All the text of a node: its string fields (a line each) and its file's content.</summary>
    static string NodeText(JsonObject n) =>
        string.Join("\n", n.Where(kv => kv.Key is not ("UID" or "Type" or "Timestamp") && kv.Value is JsonValue v && v.GetValueKind() == System.Text.Json.JsonValueKind.String).Select(kv => (string)kv.Value))
        + "\n" + S.TextOf((string)n["UID"]);

    /// <summary>An email draft from the request: greets whom it goes to, answers its subject in the style asked for, and signs with the user's name.</summary>
    static string DraftEmail(User me, JsonNode req)
    {
        var style = Str(req, "Style") ?? "";
        var conveys = Regex.Match(style, @"CONVEYS THIS MESSAGE:\s*-----\s*(.*?)\s*-----", RegexOptions.Singleline);
        var moods = new (string Key, string Line)[]
        {
            ("POSITIVE", "I agree with it, let's go ahead."), ("NEGATIVE", "I'm afraid I don't agree with it."), ("CELEBRATING", "Congratulations, this is great to hear!"),
            ("LOVED", "I loved the news!"), ("NOT HAPPY", "I'm not happy at all with it."), ("DISAPPOINTED", "I'm very disappointed with it."),
            ("UNSUBSCRIBE", "Please unsubscribe me from these emails.")
        };
        var to = (req?["To"] as JsonArray)?.Select(x => (string)x).Where(x => !string.IsNullOrWhiteSpace(x)).ToList() ?? new();
        var subject = Str(req, "Subject");
        var about = Regex.Replace(Str(req, "Text") ?? "", @"\s+", " ").Trim();
        var lines = new List<string>
        {
            to.Count > 0 ? $"Hello {string.Join(", ", to)}," : "Hello,", "",
            (string.IsNullOrWhiteSpace(subject) ? "Thank you for your message" : $"Thank you for your message about \"{subject}\"")
                + (about.Length > 0 ? $" (\"{(about.Length > 80 ? about[..80] + "..." : about)}\")." : "."),
            conveys.Success ? conveys.Groups[1].Value : moods.FirstOrDefault(m => style.Contains(m.Key, StringComparison.OrdinalIgnoreCase)).Line ?? style, "",
            "Best regards,", $"{me.FirstName} {me.LastName}".Trim()
        };
        return string.Join("\n", lines);
    }

    /// <summary>
    /// Streams the reply on the socket a line a part, then stores it with its references and sends DONE. As a model would, it starts
    /// after a wait: the client's send (its button's 300 ms fade, then Stop) runs before the first part; and the chat's messages
    /// hold the reply only once it is written. An email draft goes out as "Chat" messages, which the email composer listens for.
    /// </summary>
    static void Reply(JsonObject chat, string text, bool store, JsonObject references, string type = "ChatAI")
    {
        var chatUID = (string)chat["UID"];
        var owner = (string)chat["Owner"];
        var parts = Regex.Split(text, @"(?<=\n)");
        _ = Task.Run(async () =>
        {
            await Task.Delay(1000);
            for (var i = 0; i < parts.Length; i++)
            {
                Socket.Send(type, $"{chatUID}§{i}§{parts[i]}", owner);
                await Task.Delay(50);
            }
            if (store)
                lock (S.Gate)
                    ((JsonArray)chat["Messages"]).Add(new JsonObject { ["UID"] = Store.NewUID(), ["Author"] = AssistantAuthor, ["Text"] = text, ["Time"] = Store.Now(), ["ChattingAbout"] = null, ["References"] = references });
            Socket.Send(type, $"{chatUID}§{parts.Length}§<DONE>", owner);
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
