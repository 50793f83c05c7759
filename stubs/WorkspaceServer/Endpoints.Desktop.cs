// Stand-in for the workspace server: the desktop-app and billing endpoints. The browser version runs here: no desktop app,
// no billing; the plan is the unpaid free plan. Mail goes through the seeded mail account (a task and its mail folders).
using System.Text.Json.Nodes;

namespace WorkspaceServer;

public static partial class Endpoints
{
    const string NoDesktop = "This needs the desktop app, which can't connect to this stand-in server.";

    static void MapDesktop(RouteGroupBuilder open, RouteGroupBuilder auth)
    {
        auth.MapGet("/desktop/plan", () => Json(new JsonObject { ["Active"] = false, ["PlanType"] = "Free" }));
        // The plans' prices, in minor units, from the settings' PlanPrices; a type with none there is not offered.
        auth.MapGet("/desktop/plan/prices/{type}", (string type) =>
        {
            JsonObject prices, amounts;
            lock (S.Gate) { prices = S.Settings["PlanPrices"]?.DeepClone().AsObject(); amounts = prices?[type]?.AsObject(); }
            JsonObject Price(string k) => amounts?[k] is { } v ? new JsonObject { ["Price"] = (float)v, ["Currency"] = (string)prices["Currency"] } : null;
            return Json(new JsonObject
            {
                ["Monthly"] = Price("Monthly"), ["MonthlyOffer"] = Price("MonthlyOffer"), ["Yearly"] = Price("Yearly"), ["YearlyOffer"] = Price("YearlyOffer"),
                ["IsOfferAvailable"] = amounts != null && (float)amounts["MonthlyOffer"] < (float)amounts["Monthly"], ["IsStudent"] = false, ["IsHidden"] = amounts == null
            });
        });
        auth.MapPost("/desktop/plan/checkout", () => Results.BadRequest("Billing is not available on this stand-in server; the workspace stays on the free plan."));
        auth.MapGet("/desktop/referral-url", () => Json(""));
        // The release notes of the seed's version (other versions have none), and the index of the versions (no token: it is a plain download).
        auth.MapGet("/desktop/changelog", () => { lock (S.Gate) return Json(S.Changelog.DeepClone()); });
        auth.MapGet("/changelog/{version}", (string version) => { lock (S.Gate) return Json(version == (string)S.Changelog["Version"] ? S.Changelog.DeepClone() : new JsonObject { ["Version"] = version, ["Present"] = new JsonArray() }); });
        open.MapPost("/changelog/index.json", () => { lock (S.Gate) return Json(new JsonObject { ["files"] = new JsonArray(new JsonObject { ["name"] = (string)S.Changelog["Version"] }) }); });
        auth.MapGet("/desktop/update", () => Json(new JsonObject()));
        auth.MapPost("/desktop/update/check", () => Results.Ok());
        auth.MapPost("/desktop/update/now", () => Results.BadRequest(NoDesktop));
        auth.MapDelete("/desktop/update/manual-flag", () => Results.Ok());
        // Desktop tokens, accounts, workspace connections and requests to the shell: Endpoints.DesktopShell.cs.
        auth.MapGet("/desktop/account/oauth/{provider}", () => Results.BadRequest(NoDesktop));
        // The image picker is the shell's: it hands the image picked to the page (image-selected).
        auth.MapPost("/desktop/select/file/Image", (HttpContext ctx) => { AskShell(Me(ctx), new JsonObject { ["What"] = "image" }); return Results.Ok(); });
        auth.MapPost("/desktop/select/{what}/{type}", () => Results.BadRequest(NoDesktop));
        auth.MapGet("/desktop/outlook/stores", () => Json(new JsonObject()));
        // The icon of a file type, as the shell of a Windows machine shows it (a page's image, asked for without a token).
        open.MapGet("/desktop/extension-image/{extension}", () => Results.Bytes(Placeholder.Png, "image/png"));

        // Which apps the user connected, the recommended ones (those not connected yet: none are offered here).
        auth.MapPost("/desktop/apps/connected/{type}", (HttpContext ctx, string type) => { lock (S.Gate) Me(ctx).Storage["app-connected:" + type] = Store.Now(); return Results.Ok(); });
        auth.MapGet("/desktop/apps/recommended", () => Json(new JsonArray()));

        // Preferences of the app are the user's own, kept with their preferences.
        foreach (var name in new[] { "calendar", "general", "file-content", "recent-home-view" })
        {
            var key = "desktop-" + name;
            auth.MapGet("/desktop/preferences/" + name, (HttpContext ctx) => { lock (S.Gate) return Json(Me(ctx).Preferences[key]?.DeepClone() ?? new JsonObject()); });
            auth.MapPost("/desktop/preferences/" + name, async (HttpContext ctx) => { var b = await Body(ctx); lock (S.Gate) Me(ctx).Preferences[key] = b?.DeepClone(); return Results.Ok(); });
        }
        auth.MapGet("/desktop/hotkeys", (HttpContext ctx) => { lock (S.Gate) return Json(Me(ctx).Preferences["desktop-hotkeys"]?.DeepClone() ?? S.Settings["Hotkeys"]?.DeepClone() ?? new JsonObject()); });
        auth.MapPost("/desktop/boost", async (HttpContext ctx) => { var b = await Body(ctx); lock (S.Gate) Me(ctx).Preferences["desktop-boost"] = b?.DeepClone(); return Results.Ok(); });
        auth.MapGet("/desktop/clipboard/options", (HttpContext ctx) => { lock (S.Gate) return Json(Me(ctx).Preferences["desktop-clipboard"]?.DeepClone() ?? new JsonObject()); });
        auth.MapPost("/desktop/clipboard/options", async (HttpContext ctx) => { var b = await Body(ctx); lock (S.Gate) Me(ctx).Preferences["desktop-clipboard"] = b?.DeepClone(); return Results.Ok(); });
        // Copying an entry of the history puts its text on the machine's clipboard again (through the shell) and moves it up.
        auth.MapPost("/desktop/clipboard/copy/{uid}", (HttpContext ctx, string uid) =>
        {
            if (S.Node(uid) is not { } n || (string)n["Type"] != "_ClipboardEntry") return Results.NotFound();
            lock (S.Gate) n["Timestamp"] = Store.Now();
            AskShell(Me(ctx), new JsonObject { ["What"] = "clipboard", ["Text"] = (string)n["TextContent"] });
            Socket.Send("ClipboardUpdate", uid, Me(ctx).UID);
            return Results.Ok();
        });
        auth.MapPost("/desktop/clipboard/{copy}/{uid}", () => Results.BadRequest(NoDesktop));
        Delegate dropClip = (HttpContext ctx, string uid) =>
        {
            if (S.Node(uid) is not { } n || (string)n["Type"] != "_ClipboardEntry") return Results.NotFound();
            S.DeleteNode(uid);
            Socket.Send("ClipboardUpdate", uid, Me(ctx).UID);
            return Results.Ok();
        };
        auth.MapDelete("/desktop/clipboard/entries/{uid}", dropClip);
        auth.MapDelete("/desktop/clipboard/items/{uid}", dropClip);

        // E-mail: drafts are kept per user; the workspace's mail account (a task with a root folder of mail folders) sends,
        // replies, moves and flags mail on the stored data. The browser opens the composer on the draft answered; the desktop app's shell its
        // mail window (InMailWindow).
        auth.MapPost("/desktop/email/drafts", async (HttpContext ctx) =>
        {
            var b = await Body(ctx) as JsonObject ?? new JsonObject();
            var uid = Str(b, "DraftMessageUID") is { Length: 22 } given && Drafts().ContainsKey(given) ? given : Store.NewUID();
            b["DraftMessageUID"] = uid;
            b["Owner"] = Me(ctx).UID;
            lock (S.Gate) Drafts()[uid] = b.DeepClone();
            return Json(uid);
        });
        auth.MapGet("/desktop/email/drafts/{uid}", (HttpContext ctx, string uid) =>
        {
            lock (S.Gate) return MyDraft(ctx, uid) is { } d ? Json(DraftOut(d)) : Results.NotFound();
        });
        auth.MapDelete("/desktop/email/drafts/{uid}", (HttpContext ctx, string uid) => { lock (S.Gate) return MyDraft(ctx, uid) != null && Drafts().Remove(uid) ? Results.Ok() : Results.NotFound(); });
        auth.MapPost("/desktop/email/drafts/{uid}/open", (HttpContext ctx, string uid) => { lock (S.Gate) return MyDraft(ctx, uid) is { } d ? Json(DraftOut(d)) : Results.NotFound(); });
        // Sending stores the mail as a sent email of the account (in its "Sent Items" folder, linked to the contacts written to, with the draft's
        // attachments that are nodes as its attachments, linked as a seeded mail's are) and drops the draft.
        auth.MapPost("/desktop/email/drafts/{uid}/send", (HttpContext ctx, string uid) =>
        {
            var me = Me(ctx);
            JsonObject d;
            lock (S.Gate) d = MyDraft(ctx, uid);
            if (d == null) return Results.NotFound();
            var task = Sender(S.Tasks.GetValueOrDefault(Str(d, "TaskUID") ?? ""), me);
            if (task == null) return Results.BadRequest("No mail account to send from.");
            string[] List(string key) => (d[key] as JsonArray)?.Select(x => (string)x).Where(x => !string.IsNullOrWhiteSpace(x)).ToArray() ?? Array.Empty<string>();
            var (to, cc, bcc) = (List("TO"), List("CC"), List("BCC"));
            if (to.Length + cc.Length + bcc.Length == 0) return Results.BadRequest("The mail has no recipient.");
            var subject = Str(d, "Subject") ?? "";
            var from = $"{me.FirstName} {me.LastName} <{me.Email}>";
            var eml = $"From: {from}\r\nTo: {string.Join(", ", to)}\r\n" + (cc.Length > 0 ? $"Cc: {string.Join(", ", cc)}\r\n" : "")
                    + $"Subject: {subject}\r\nDate: {DateTimeOffset.UtcNow:r}\r\nContent-Type: text/html; charset=utf-8\r\n\r\n{Str(d, "HTMLBody") ?? ""}\r\n";
            var data = System.Text.Encoding.UTF8.GetBytes(eml);
            var name = (string.IsNullOrWhiteSpace(subject) ? "(no subject)" : subject) + ".eml";
            var node = S.AddNode("_FileEntry", new JsonObject
            {
                ["OriginalName"] = name, ["ContentType"] = "message/rfc822", ["Extension"] = ".eml", ["Size"] = data.Length, ["Indexed"] = true,
                ["Source"] = (string)task["TaskTypeName"], ["Unread"] = false, ["Blocked"] = false, ["Url"] = "",
                ["Metadata"] = new JsonObject { ["Subject"] = subject, ["From"] = me.Email, ["To"] = string.Join(", ", to) }
            });
            var sent = (string)node["UID"];
            lock (S.Gate)
            {
                S.Files[sent] = new StoredFile { Name = name, ContentType = "message/rfc822", Data = data };
                Drafts().Remove(uid);
            }
            if (MailFolder(task, "Sent Items") is { } folder) S.Link((string)folder["UID"], sent, "HasFile", "_ParentFolder");
            if (ContactOf(me.Email) is { } self) S.Link(sent, self, "_EmailSentBy", "_SentEmail");
            foreach (var (list, edge, back) in new[] { (to, "_EmailSentTo", "_ReceivedEmail"), (cc, "_EmailSentCC", "_ReceivedEmailCC"), (bcc, "_EmailSentBCC", "_ReceivedEmailBCC") })
                foreach (var c in list.Select(ContactOf).Where(c => c != null).Distinct()) S.Link(sent, c, edge, back);
            foreach (var a in List("Attachments").Where(a => S.Node(a) != null)) { S.Link(sent, a, "_HasAttachment", "_AttachmentOf"); S.Link(sent, a, "_Owns", "_OwnedBy"); }
            NodeChanged(sent, "Add");
            return Results.Ok();
        });
        auth.MapPost("/desktop/email/forward-attachment/{uid}", () => Results.BadRequest(NoDesktop));
        // The desktop app's mail window is closed by the shell.
        auth.MapPost("/desktop/email/window/close", (HttpContext ctx) => { AskShell(Me(ctx), new JsonObject { ["What"] = "close-email" }); return Results.Ok(); });
        // A new mail from the account, to a contact when one is given.
        auth.MapPost("/desktop/email/new", (HttpContext ctx, string to, string task) =>
        {
            var account = Sender(S.Tasks.GetValueOrDefault(task ?? ""), Me(ctx));
            if (account == null) return Results.BadRequest("No mail account to send from.");
            var contact = S.Node(to);
            return Json(InMailWindow(ctx, NewDraft(ctx, account, "Compose", null, "", contact?["Email"] is { } e ? new[] { (string)e } : Array.Empty<string>(), Array.Empty<string>())));
        });
        // Reply, reply all and forward make a draft answering the email; archive and read move or flag it.
        auth.MapPost("/desktop/email/{uid}/{action}", (HttpContext ctx, string uid, string action) =>
        {
            if (!IsEmail(uid) || S.Node(uid) is not { } email) return Results.NotFound();
            var me = Me(ctx);
            switch (action)
            {
                case "archive":
                    if (MailTask(uid) is not { } t || MailFolder(t, "Archive") is not { } archive) return Results.BadRequest("This mail account has no archive folder.");
                    MoveMail(uid, (string)archive["UID"]);
                    return Results.Ok();
                case "read":
                    lock (S.Gate) email["Unread"] = false;
                    NodeChanged(uid, "Update");
                    return Results.Ok();
            }
            if (!Enum.TryParse<MailAction>(action, out var act)) return Results.NotFound();
            var account = Sender(MailTask(uid), me);
            if (account == null) return Results.BadRequest("No mail account to send from.");
            var h = ParseEmail(uid).Headers;
            string[] Addresses(string header) => (h.GetValueOrDefault(header) ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
            bool NotMe(string a) => !a.Contains(me.Email, StringComparison.OrdinalIgnoreCase);
            var (to, cc) = act switch
            {
                MailAction.Reply => (Addresses("From"), Array.Empty<string>()),
                MailAction.ReplyAll => (Addresses("From").Concat(Addresses("To")).Where(NotMe).ToArray(), Addresses("Cc").Where(NotMe).ToArray()),
                _ => (Array.Empty<string>(), Array.Empty<string>())
            };
            var subject = (act == MailAction.Forward ? "FW: " : "RE: ") + Thread(h.GetValueOrDefault("Subject"));
            return Json(InMailWindow(ctx, NewDraft(ctx, account, act.ToString(), uid, subject, to, cc)));
        });
        auth.MapPost("/desktop/email/{uid}/move/{folder}", (string uid, string folder) =>
        {
            if (!IsEmail(uid) || MailTask(uid) is not { } t || !MailFolders(t).Any(f => (string)f["UID"] == folder)) return Results.NotFound();
            MoveMail(uid, folder);
            return Results.Ok();
        });
        // Deleting moves the mail to the account's "Deleted Items"; deleting it there removes it.
        auth.MapDelete("/desktop/email/{uid}", (string uid) =>
        {
            if (!IsEmail(uid)) return Results.NotFound();
            var deleted = MailTask(uid) is { } t ? MailFolder(t, "Deleted Items") : null;
            if (deleted != null && ParentFolder(uid) != deleted) MoveMail(uid, (string)deleted["UID"]);
            else { S.DeleteNode(uid); NodeChanged(uid, "Delete"); }
            return Results.Ok();
        });
        auth.MapDelete("/desktop/email/{uid}/read", (string uid) =>
        {
            if (!IsEmail(uid) || S.Node(uid) is not { } email) return Results.NotFound();
            lock (S.Gate) email["Unread"] = true;
            NodeChanged(uid, "Update");
            return Results.Ok();
        });
        // The email being answered, read from the stored message.
        auth.MapGet("/desktop/email/{uid}/previous", (string uid) =>
        {
            if (!IsEmail(uid)) return Results.NotFound();
            var (h, body) = ParseEmail(uid);
            JsonArray Addresses(string header) => Strs((h.GetValueOrDefault(header) ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries));
            return Json(new JsonObject
            {
                ["TaskUID"] = (string)MailTask(uid)?["TaskUID"], ["SourceEmail"] = uid, ["From"] = Addresses("From"), ["TO"] = Addresses("To"), ["CC"] = Addresses("Cc"), ["BCC"] = new JsonArray(),
                ["Subject"] = h.GetValueOrDefault("Subject") ?? "", ["HTMLBody"] = body, ["TextBody"] = "",
                ["Sent"] = DateTimeOffset.TryParse(h.GetValueOrDefault("Date"), out var sent) ? sent.ToString("o") : null
            });
        });
        // The folders of the email's account it can be moved to: all but the one it is in.
        auth.MapGet("/desktop/email/{uid}/move-targets", (string uid) =>
        {
            var map = new JsonObject();
            if (IsEmail(uid) && MailTask(uid) is { } t)
                foreach (var f in MailFolders(t).Where(f => f != ParentFolder(uid)))
                    map[(string)f["UID"]] = new JsonObject { ["UID"] = (string)f["UID"], ["DisplayName"] = Store.Label(f) };
            return Json(new JsonObject { ["TargetMap"] = map });
        });
        auth.MapGet("/extractor/desktop/status", () => Json((JsonNode)null));
    }

    static JsonObject Drafts() => (S.Settings["Drafts"] ??= new JsonObject()).AsObject();

    enum MailAction { Reply, ReplyAll, Forward }

    static JsonObject MyDraft(HttpContext ctx, string uid) => Drafts()[uid] is JsonObject d && (string)d["Owner"] == Me(ctx).UID ? d : null;

    static JsonObject DraftOut(JsonObject d)
    {
        var o = d.DeepClone().AsObject();
        o.Remove("Owner");
        return o;
    }

    /// <summary>Stores a draft of the user's from the account, to the given addresses (with the contacts of those addresses), and answers it.</summary>
    static JsonObject NewDraft(HttpContext ctx, JsonObject account, string action, string source, string subject, string[] to, string[] cc)
    {
        var uid = Store.NewUID();
        // A forward carries the mail's attachments: the draft lists them and has them as its attachments in the graph.
        var attachments = action == nameof(MailAction.Forward) ? S.Neighbors(source, null, new[] { "_HasAttachment" }).Select(a => (string)a["UID"]).ToArray() : Array.Empty<string>();
        foreach (var a in attachments) S.Link(uid, a, "_HasAttachment");
        var d = new JsonObject
        {
            ["DraftMessageUID"] = uid, ["TaskUID"] = (string)account["TaskUID"], ["Action"] = action, ["SourceEmail"] = source,
            ["TO"] = Strs(to), ["CC"] = Strs(cc), ["BCC"] = new JsonArray(),
            ["ToUIDs"] = Strs(to.Select(ContactOf).Where(c => c != null).Distinct()), ["CcUIDs"] = Strs(cc.Select(ContactOf).Where(c => c != null).Distinct()), ["BccUIDs"] = new JsonArray(),
            ["Subject"] = subject, ["HTMLBody"] = "", ["TextBody"] = "", ["Attachments"] = Strs(attachments), ["Owner"] = Me(ctx).UID
        };
        lock (S.Gate) Drafts()[uid] = d;
        return DraftOut(d);
    }

    /// <summary>The contact with the address ("Name &lt;a@b&gt;" or "a@b"), if there is one.</summary>
    static string ContactOf(string address)
    {
        var m = System.Text.RegularExpressions.Regex.Match(address ?? "", @"<([^>]+)>");
        var email = (m.Success ? m.Groups[1].Value : address ?? "").Trim();
        return (string)S.OfType("_Contact").FirstOrDefault(c => string.Equals((string)c["Email"], email, StringComparison.OrdinalIgnoreCase))?["UID"];
    }

    /// <summary>The mail account an email (or folder) belongs to: the task whose root folder is at the top of its folders.</summary>
    static JsonObject MailTask(string uid)
    {
        var seen = new HashSet<string>();
        for (var at = uid; at != null && seen.Add(at); at = (string)ParentFolder(at)?["UID"])
            lock (S.Gate)
                if (S.Tasks.Values.FirstOrDefault(sp => (string)sp["RootFolderUID"] == at) is { } task) return task;
        return null;
    }

    /// <summary>The folders under the account's root folder.</summary>
    static List<JsonObject> MailFolders(JsonObject task)
    {
        var found = new List<JsonObject>();
        var next = new Queue<string>(new[] { (string)task["RootFolderUID"] });
        while (next.Count > 0)
            foreach (var f in S.Neighbors(next.Dequeue(), new[] { "_Folder" }, new[] { "HasSubfolder" }).Where(f => !found.Contains(f)))
            {
                found.Add(f);
                next.Enqueue((string)f["UID"]);
            }
        return found;
    }

    static JsonObject MailFolder(JsonObject task, string name) => MailFolders(task).FirstOrDefault(f => string.Equals(Store.Label(f), name, StringComparison.OrdinalIgnoreCase));

    /// <summary>The first mail account that may send (the workspace's EmailSenderTasks).</summary>
    static JsonObject SenderTask(User me)
    {
        lock (S.Gate)
        {
            var senders = (S.Settings["UI"]?["EmailSenderTasks"] as JsonArray)?.Select(x => (string)x).ToList() ?? new();
            return senders.Select(t => S.Tasks.GetValueOrDefault(t ?? "")).FirstOrDefault(sp => sp != null);
        }
    }

    /// <summary>The account to send from: the task when it is one of the workspace's EmailSenderTasks, else the user's sender account
    /// (a mail of an account that only imports, like an archive, is answered from it).</summary>
    static JsonObject Sender(JsonObject task, User me)
    {
        lock (S.Gate)
            if (task != null && (S.Settings["UI"]?["EmailSenderTasks"] as JsonArray)?.Any(x => (string)x == (string)task["TaskUID"]) == true) return task;
        return SenderTask(me);
    }

    /// <summary>The desktop app's mail window is the shell's to open, on the draft, when the desktop app's page asked (the page the request
    /// came from is /desktop.html, inside the shell); the browser's page opens its own composer on the draft it is answered.</summary>
    static JsonObject InMailWindow(HttpContext ctx, JsonObject draft)
    {
        if (Uri.TryCreate(ctx.Request.Headers.Referer.ToString(), UriKind.Absolute, out var from) && from.AbsolutePath.EndsWith("/desktop.html"))
            AskShell(Me(ctx), new JsonObject { ["What"] = "email", ["Route"] = $"#/desktop/send-email?taskUID={draft["TaskUID"]}&action={draft["Action"]}&draftUID={draft["DraftMessageUID"]}"
                + (draft["SourceEmail"] is { } source ? $"&sourceEmail={source}" : "") + ctx.Request.Query["extra"] });
        return draft;
    }

    static void MoveMail(string uid, string folder)
    {
        foreach (var old in S.EdgesOf(uid, new[] { "_ParentFolder" })) S.Unlink(uid, old.To, "_ParentFolder", "HasFile");
        S.Link(folder, uid, "HasFile", "_ParentFolder");
        NodeChanged(uid, "Update");
    }
}
