// Stand-in for the workspace server: file contents, previews, downloads, emails and blobs.
using System.Text;
using System.Text.Json.Nodes;

namespace WorkspaceServer;

public static partial class Endpoints
{
    static void MapFiles(RouteGroupBuilder open, RouteGroupBuilder auth)
    {
        // Media elements and links can't send the bearer header, so content addresses are open here (the user is in the path).
        // With a file token (Files.DownloadFile's link) it comes as a download.
        open.MapGet("/files/file/{uid}", (HttpContext ctx, string uid, string? token) => FileResult(uid, token != null && Auth.UserOf(ctx, S) != null));
        // The stored rendering of a file: a PDF is its own, an email's is its HTML body.
        open.MapGet("/files/file/aspdf/{uid}", (string uid) => IsPdf(uid) ? FileResult(uid, false) : IsEmail(uid) ? Results.Text(ParseEmail(uid).Body, "text/html") : Results.NotFound());
        open.MapGet("/files/file/live-pdf-preview/{uid}", (string uid) => IsPdf(uid) ? FileResult(uid, false) : Results.NotFound());
        open.MapGet("/files/file/{uid}/download/{user}", (string uid, string user) => S.Users.ContainsKey(user) ? FileResult(uid, true) : Results.Unauthorized());
        // Page previews and thumbnails: an image is its own preview; other files have no page images here.
        Delegate page = (string uid, int n) =>
        {
            if (!S.Files.TryGetValue(uid, out var f)) return Results.NotFound();
            return f.ContentType.StartsWith("image/") && n == 0 ? Results.Bytes(f.Data, f.ContentType) : Results.Bytes(Placeholder.Png, "image/png");
        };
        open.MapGet("/files/file/{uid}/content/page/{n:int}/preview/{user}", page);
        open.MapGet("/files/file/{uid}/content/page/{n:int}/thumbnail/{user}", page);

        // Uploads: each becomes a _FileEntry node holding the content, filed under a space, a team or a user.
        auth.MapPost("/files/space/{uid}", (HttpContext ctx, string uid) => Upload(ctx, "space", uid));
        auth.MapPost("/files/group/{uid}", (HttpContext ctx, string uid) => Upload(ctx, "group", uid));
        auth.MapPost("/files/user/{uid}/{visibility}", (HttpContext ctx, string uid, string visibility) => Upload(ctx, visibility, uid));
        // Images for the sources' display settings are kept as files of their own; the answer is their id.
        auth.MapPost("/ui/source-display-setting/upload-image", async (HttpContext ctx, string source) => await ReadUpload(ctx) is { } f ? Json(StoreImage(f, source)) : Results.BadRequest("No file."));
        auth.MapPost("/users/source-display-setting/upload-image", async (HttpContext ctx, string source) => await ReadUpload(ctx) is { } f ? Json(StoreImage(f, source)) : Results.BadRequest("No file."));

        auth.MapDelete("/files/file/{uid}", (string uid) =>
        {
            if (!S.Files.ContainsKey(uid)) return Results.NotFound();
            S.DeleteNode(uid);
            NodeChanged(uid, "Delete");
            return Results.Ok();
        });
        auth.MapGet("/files/file/{uid}/token", (HttpContext ctx, string uid) => S.Files.ContainsKey(uid) || S.Spaces.ContainsKey(uid) ? Json(Auth.IssueFileToken(Me(ctx))) : Results.NotFound());
        auth.MapGet("/files/file/{uid}/text", (string uid, int? length) =>
        {
            if (!S.Files.TryGetValue(uid, out var f)) return Results.NotFound();
            var text = Store.IsText(f.ContentType) ? Encoding.UTF8.GetString(f.Data) : "";
            return Text(length > 0 && text.Length > length ? text[..length.Value] : text);
        });
        auth.MapGet("/files/file/{uid}/indexed-text", (string uid) => S.Files.ContainsKey(uid) ? Text(IndexedText(uid)) : Results.NotFound());
        auth.MapGet("/files/file/{uid}/info", (string uid) =>
        {
            if (S.Node(uid) is not { } n || !S.Files.TryGetValue(uid, out var f)) return Results.NotFound();
            return Json(new JsonObject
            {
                ["UID"] = uid, ["OriginalName"] = f.Name, ["ContentType"] = f.ContentType, ["Size"] = f.Data.Length,
                ["Indexed"] = (bool?)n["Indexed"] ?? true, ["Extension"] = Path.GetExtension(f.Name), ["Source"] = (string)n["Source"], ["Timestamp"] = n["Timestamp"]?.DeepClone()
            });
        });
        auth.MapGet("/files/file/{uid}/path", (string uid) =>
            S.Node(uid) is { } n && S.Files.TryGetValue(uid, out var f) ? Json($"{(string)n["Source"] ?? "Files"}/{f.Name}") : Results.NotFound());
        auth.MapGet("/files/file/{uid}/pages", (string uid) =>
            S.Files.TryGetValue(uid, out var f) ? Json(new JsonObject { ["Pages"] = f.ContentType == "application/pdf" ? CountPdfPages(f.Data) : 1, ["HasPDFRender"] = f.ContentType == "application/pdf" }) : Results.NotFound());
        auth.MapGet("/files/file/{uid}/preview-type", (string uid) =>
            S.Files.TryGetValue(uid, out var f) ? Json(f.ContentType == "application/pdf" ? "PDF" : f.ContentType.StartsWith("message/") ? "HTML" : "None") : Results.NotFound());
        // No converter to PDF runs here, so no live preview is ever started: files show as they are.
        auth.MapPost("/files/file/{uid}/live-pdf-preview", (string uid) => S.Files.ContainsKey(uid) ? Json(false) : Results.NotFound());
        auth.MapDelete("/files/file/{uid}/live-pdf-preview", () => Results.Ok());
        // Nothing transcribes here: a file has the transcript the seed gives it, or none (null).
        auth.MapGet("/files/file/{uid}/transcript", (string uid) => S.Files.TryGetValue(uid, out var f) ? Json(f.Transcript) : Results.NotFound());
        // The files live on the server, not on the user's computer: a browser opens them by downloading.
        auth.MapPost("/files/file/{uid}/open", (string uid) => S.Files.ContainsKey(uid) ? Text("") : Results.NotFound());
        auth.MapPost("/files/file/{uid}/open-folder", () => Text("Sorry, folders can only be opened on the computer that holds them."));
        auth.MapPost("/files/folder/{uid}/open", () => Results.Ok());

        // Emails: the HTML body is a blob named by the email's uid.
        auth.MapGet("/files/file/{uid}/content/email", (string uid) => IsEmail(uid) ? Json(uid) : Results.NotFound());
        auth.MapGet("/files/email/{uid}/content", (string uid, int? length) =>
        {
            if (!IsEmail(uid)) return Results.NotFound();
            var text = HtmlToText(ParseEmail(uid).Body);
            if (length > 0 && text.Length > length) text = text[..length.Value];
            return Json(new JsonObject { ["UID"] = uid, ["Type"] = "_FileEntry", ["Document"] = DocumentOf(text) });
        });
        auth.MapGet("/files/email/{uid}/thread", (string uid) =>
        {
            if (!IsEmail(uid)) return Results.NotFound();
            var subject = Thread(ParseEmail(uid).Headers.GetValueOrDefault("Subject"));
            lock (S.Gate) return Json(Strs(S.Files.Keys.Where(k => IsEmail(k) && Thread(ParseEmail(k).Headers.GetValueOrDefault("Subject")) == subject)));
        });
        // Blobs are also image sources in rendered pages, which carry no token.
        open.MapGet("/blob/{uid}", (string uid) => BlobResult(uid));
        open.MapGet("/blob/get/{uid}", (string uid) => BlobResult(uid));
        auth.MapGet("/nodes/{uid}/document/{field}", (string uid, string field) =>
            S.Node(uid) is { } n ? Json(DocumentOf(field == "Content" || n[field] == null ? IndexedText(uid) : HtmlToText(n[field].ToString()))) : Results.NotFound());
    }

    static async Task<StoredFile> ReadUpload(HttpContext ctx)
    {
        if (!ctx.Request.HasFormContentType) return null;
        var form = await ctx.Request.ReadFormAsync();
        var file = form.Files["file"] ?? form.Files.FirstOrDefault();
        if (file == null) return null;
        using var ms = new MemoryStream();
        await file.CopyToAsync(ms);
        var type = string.IsNullOrEmpty(file.ContentType) || file.ContentType == "application/octet-stream"
            ? (new Microsoft.AspNetCore.StaticFiles.FileExtensionContentTypeProvider().TryGetContentType(file.FileName, out var t) ? t : "application/octet-stream") : file.ContentType;
        return new StoredFile { Name = Path.GetFileName(file.FileName), ContentType = type, Data = ms.ToArray() };
    }

    static string StoreImage(StoredFile f, string source)
    {
        var uid = Store.NewUID();
        lock (S.Gate) S.Files[uid] = f;
        lock (S.Gate) ((S.Settings["SourceImages"] ??= new JsonObject()).AsObject())[source ?? ""] = uid;
        return uid;
    }

    static async Task<IResult> Upload(HttpContext ctx, string where, string target)
    {
        var me = Me(ctx);
        if (where == "space" && Visible(ctx, target, "UserDefined") == null) return Results.NotFound("No such space.");
        if (where == "group" && S.Node(target) is not { } g) return Results.NotFound("No such team.");
        if (where is "private" or "public" && target != me.UID && !me.IsAdmin) return Results.StatusCode(403);
        if (await ReadUpload(ctx) is not { } f) return Results.BadRequest("Send the file as a form field named file.");
        var sha = Convert.ToHexString(System.Security.Cryptography.SHA256.HashData(f.Data));
        JsonObject Result(string uid) => new() { ["UID"] = uid, ["Size"] = f.Data.Length, ["ContentType"] = f.ContentType, ["SHA256"] = sha };
        string existing;
        lock (S.Gate) existing = S.Nodes.Values.FirstOrDefault(n => (string)n["Type"] == "_FileEntry" && (string)n["SHA256"] == sha)?["UID"]?.ToString();
        if (existing != null) return Results.Content(Result(existing).ToJsonString(), "application/json", statusCode: 409);
        var node = S.AddNode("_FileEntry", new JsonObject
        {
            ["OriginalName"] = f.Name, ["ContentType"] = f.ContentType, ["Extension"] = Path.GetExtension(f.Name), ["Size"] = f.Data.Length, ["SHA256"] = sha,
            ["Indexed"] = true, ["Source"] = ctx.Request.Query["source"].FirstOrDefault() ?? "Upload", ["Unread"] = false, ["Blocked"] = false, ["Url"] = "",
            ["UploadedBy"] = me.UID, ["UploadedTo"] = target, ["Visibility"] = where
        });
        var uid = (string)node["UID"];
        lock (S.Gate) S.Files[uid] = f;
        Happened("files/uploaded");
        S.Link(uid, me.UID, "UploadedBy", "Uploaded");
        if (where == "space") lock (S.Gate) ((JsonArray)(S.Spaces[target]["Content"] ??= new JsonArray())).Add(uid);
        if (where == "group") S.Link(uid, target, "SharedWith", "HasFile");
        NodeChanged(uid, "Add");
        return Json(Result(uid));
    }

    static bool IsPdf(string uid) => S.Files.TryGetValue(uid, out var f) && f.ContentType == "application/pdf";
    static bool IsEmail(string uid) => S.Files.TryGetValue(uid, out var f) && (f.ContentType == "message/rfc822" || f.ContentType == "application/vnd.ms-outlook");
    static string Thread(string subject) => System.Text.RegularExpressions.Regex.Replace(subject ?? "", @"^\s*((re|fw|fwd)\s*:\s*)+", "", System.Text.RegularExpressions.RegexOptions.IgnoreCase).Trim();

    static IResult FileResult(string uid, bool attachment)
    {
        if (!S.Files.TryGetValue(uid, out var f)) return Results.NotFound();
        return attachment ? Results.File(f.Data, f.ContentType, f.Name) : Results.File(f.Data, f.ContentType, enableRangeProcessing: true);
    }

    static IResult BlobResult(string uid)
    {
        lock (S.Gate) if (S.Blobs.TryGetValue(uid, out var b)) return Results.Text(b, "text/html");
        if (IsEmail(uid)) return Results.Text(ParseEmail(uid).Body, "text/html");
        return S.Files.TryGetValue(uid, out var f) ? Results.Bytes(f.Data, f.ContentType) : Results.NotFound();
    }

    /// <summary>Headers and body of a stored RFC 822 message (the body is taken as HTML when it says so, else escaped text).</summary>
    static (Dictionary<string, string> Headers, string Body) ParseEmail(string uid)
    {
        var text = S.TextOf(uid).Replace("\r\n", "\n");
        int split = text.IndexOf("\n\n");
        var head = split < 0 ? text : text[..split];
        var body = split < 0 ? "" : text[(split + 2)..];
        var headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        foreach (var line in head.Split('\n'))
        {
            int c = line.IndexOf(':');
            if (c > 0) headers[line[..c].Trim()] = line[(c + 1)..].Trim();
        }
        if (!headers.GetValueOrDefault("Content-Type", "").Contains("html")) body = "<pre>" + System.Net.WebUtility.HtmlEncode(body) + "</pre>";
        return (headers, body.Trim());
    }

    /// <summary>The text the workspace reads from a file: the text itself, an email's body, or the strings drawn in a PDF.</summary>
    static string IndexedText(string uid)
    {
        if (!S.Files.TryGetValue(uid, out var f)) return "";
        if (IsEmail(uid)) { var e = ParseEmail(uid); return $"{e.Headers.GetValueOrDefault("Subject")}\n{HtmlToText(e.Body)}"; }
        return S.TextOf(uid);
    }

    static int CountPdfPages(byte[] data) => Math.Max(1, System.Text.RegularExpressions.Regex.Matches(Encoding.Latin1.GetString(data), @"/Type\s*/Page(?!s)").Count);

    static string HtmlToText(string html) =>
        System.Net.WebUtility.HtmlDecode(System.Text.RegularExpressions.Regex.Replace(System.Text.RegularExpressions.Regex.Replace(html ?? "", @"<(br|/p|/div|/h\d|/li)[^>]*>", "\n"), "<[^>]+>", "")).Trim();

    /// <summary>A plain document: the text, with no entities marked.</summary>
    static JsonObject DocumentOf(string text) => new() { ["Value"] = text ?? "" };
}
