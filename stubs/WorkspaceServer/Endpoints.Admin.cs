// Stand-in for the workspace server: what the admin package's modals and the first-run setup call (adding abbreviations, the AI assistant's connector).
using System.Text.Json.Nodes;

namespace WorkspaceServer;

public static partial class Endpoints
{
    static void MapAdmin(RouteGroupBuilder auth, RouteGroupBuilder admin)
    {
        // An abbreviation is an _Abbreviation node: its short forms and what they stand for; both are needed.
        auth.MapPost("/nlp/abbreviations", async (HttpContext ctx) =>
        {
            var b = await Body(ctx);
            var forms = (b?["AbbreviatedAs"] as JsonArray ?? new JsonArray()).Select(f => ((string)f)?.Trim()).Where(f => !string.IsNullOrEmpty(f)).ToArray();
            var description = Str(b, "Description")?.Trim();
            if (forms.Length == 0 || string.IsNullOrEmpty(description)) return Results.BadRequest("An abbreviation needs a short form and what it stands for.");
            var uid = (string)S.AddNode("_Abbreviation", new JsonObject
            {
                ["AbbreviatedAs"] = Strs(forms), ["Description"] = description, ["DescriptionAndAbbreviation"] = $"{description} ({string.Join(", ", forms)})"
            })["UID"];
            NodeChanged(uid, "Update");
            return Json(uid);
        });
        // The AI assistant's connector: the setup turns the assistant on with it.
        admin.MapPost("/datasources/connect/ChatGPT", () =>
        {
            lock (S.Gate)
            {
                var ui = (S.Settings["UI"] ??= new JsonObject()).AsObject();
                ui["HasChatAI"] = true;
                S.Settings["ChatGPTTask"] ??= Store.NewUID();
                return Json((string)S.Settings["ChatGPTTask"]);
            }
        });
    }
}
