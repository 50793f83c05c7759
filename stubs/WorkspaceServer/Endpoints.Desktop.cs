// Stand-in for the workspace server: the desktop-app and billing endpoints. The browser version runs here: no desktop app,
// no mail client, no billing; the plan is the unpaid free plan.
using System.Text.Json.Nodes;

namespace WorkspaceServer;

public static partial class Endpoints
{
    const string NoDesktop = "This needs the desktop app, which can't connect to this stand-in server.";

    static void MapDesktop(RouteGroupBuilder auth)
    {
        auth.MapGet("/desktop/plan", () => Json(new JsonObject { ["Active"] = false, ["PlanType"] = "Free" }));
        auth.MapGet("/desktop/plan/prices/{type}", () => Json(new JsonObject
        {
            ["Monthly"] = null, ["MonthlyOffer"] = null, ["Yearly"] = null, ["YearlyOffer"] = null, ["IsOfferAvailable"] = false, ["IsStudent"] = false, ["IsHidden"] = true
        }));
        auth.MapPost("/desktop/plan/checkout", () => Results.BadRequest("Billing is not available on this stand-in server; the workspace stays on the free plan."));
        auth.MapGet("/desktop/referral-url", () => Json(""));
        // This server has no release history: every changelog is empty.
        auth.MapGet("/desktop/changelog", () => Json(new JsonObject { ["Version"] = "stand-in", ["Present"] = new JsonArray() }));
        auth.MapGet("/changelog/{version}", (string version) => Json(new JsonObject { ["Version"] = version, ["Present"] = new JsonArray() }));
        auth.MapGet("/desktop/update", () => Json(new JsonObject()));
        auth.MapPost("/desktop/update/check", () => Results.Ok());
        auth.MapPost("/desktop/update/now", () => Results.BadRequest(NoDesktop));
        auth.MapDelete("/desktop/update/manual-flag", () => Results.Ok());
        // Desktop tokens, accounts, workspace connections and requests to the shell: Endpoints.DesktopShell.cs.
        auth.MapGet("/desktop/account/oauth/{provider}", () => Results.BadRequest(NoDesktop));
        auth.MapPost("/desktop/select/{what}/{type}", () => Results.BadRequest(NoDesktop));
        auth.MapGet("/desktop/outlook/stores", () => Json(new JsonObject()));
        auth.MapGet("/desktop/extension-image/{extension}", () => Results.Bytes(Placeholder.Png, "image/png"));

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
        auth.MapGet("/desktop/hotkeys", (HttpContext ctx) => { lock (S.Gate) return Json(Me(ctx).Preferences["desktop-hotkeys"]?.DeepClone() ?? new JsonObject()); });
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

        // Drafts are kept; sending or opening mail needs a mail client, which the desktop app is.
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
            lock (S.Gate)
            {
                if (Drafts()[uid] is not JsonObject d || (string)d["Owner"] != Me(ctx).UID) return Results.NotFound();
                var o = d.DeepClone().AsObject();
                o.Remove("Owner");
                return Json(o);
            }
        });
        auth.MapDelete("/desktop/email/drafts/{uid}", (HttpContext ctx, string uid) => { lock (S.Gate) return Drafts().Remove(uid) ? Results.Ok() : Results.NotFound(); });
        auth.MapPost("/desktop/email/drafts/{uid}/{action}", () => Results.BadRequest(NoDesktop));
        auth.MapPost("/desktop/email/{a}", () => Results.BadRequest(NoDesktop));
        auth.MapPost("/desktop/email/{a}/{b}", () => Results.BadRequest(NoDesktop));
        auth.MapPost("/desktop/email/{a}/{b}/{c}", () => Results.BadRequest(NoDesktop));
        auth.MapDelete("/desktop/email/{a}", () => Results.BadRequest(NoDesktop));
        auth.MapDelete("/desktop/email/{a}/read", () => Results.BadRequest(NoDesktop));
        auth.MapGet("/desktop/email/{uid}/previous", () => Results.NotFound());
        auth.MapGet("/desktop/email/{uid}/move-targets", () => Json(new JsonObject()));
        auth.MapGet("/extractor/desktop/status", () => Json((JsonNode)null));
    }

    static JsonObject Drafts() => (S.Settings["Drafts"] ??= new JsonObject()).AsObject();
}
