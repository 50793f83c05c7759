// Stand-in for the workspace server: the user's notes (_Note nodes).
using System.Text.Json.Nodes;

namespace WorkspaceServer;

public static partial class Endpoints
{
    static void MapNotes(RouteGroupBuilder auth)
    {
        auth.MapPost("/notes", (HttpContext ctx, string relatedTo) =>
        {
            var me = Me(ctx);
            var uid = (string)S.AddNode("_Note", new JsonObject { ["Title"] = "", ["HTML"] = "", ["Text"] = "", ["Icon"] = "", ["Owner"] = me.UID })["UID"];
            S.Link(me.UID, uid, "HasNote", "NoteOf");
            // The client reads what a note is about by the note's _NoteOf edges, and a file's notes by its _HasNote edges.
            if (!string.IsNullOrEmpty(relatedTo) && S.Node(relatedTo) != null) S.Link(uid, relatedTo, "_NoteOf", "_HasNote");
            NodeChanged(uid, "Add");
            return Json(uid);
        });
        auth.MapPut("/notes/{uid}", async (HttpContext ctx, string uid) =>
        {
            if (Note(ctx, uid) is not { } n) return Results.NotFound();
            var b = await Body(ctx);
            lock (S.Gate)
            {
                n["Title"] = Str(b, "Title") ?? "";
                n["HTML"] = Str(b, "HTML") ?? "";
                n["Text"] = HtmlToText(Str(b, "HTML"));
                n["Icon"] = Str(b, "Icon") ?? "";
                n["Timestamp"] = Store.Now();
            }
            NodeChanged(uid, "Update");
            return Results.Ok();
        });
        auth.MapDelete("/notes/{uid}", (HttpContext ctx, string uid) =>
        {
            if (Note(ctx, uid) is null) return Results.NotFound();
            S.DeleteNode(uid);
            NodeChanged(uid, "Delete");
            return Results.Ok();
        });
    }

    /// <summary>A note the user may change: their own (admins may change any).</summary>
    static JsonObject Note(HttpContext ctx, string uid) =>
        S.Node(uid) is { } n && (string)n["Type"] == "_Note" && ((string)n["Owner"] == Me(ctx).UID || Me(ctx).IsAdmin) ? n : null;
}
