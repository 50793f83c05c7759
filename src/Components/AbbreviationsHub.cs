/*
 * Builds an abbreviations page around a search area bound to the "abbreviations" endpoint, and
 * adds import, merge and delete actions for users who are admins or hold the abbreviate role. The
 * constructor creates a refresh delegate that re-runs the search and passes it to the import modal
 * and the merge modal, so both can reload results after changing data. Each rendered result is
 * stored by node UID, which lets a delete fade and collapse its card in place instead of searching
 * again. OpenMergeModal lists the other abbreviations that share the target's first AbbreviatedAs
 * value, lets the user toggle which ones to merge, and posts that selection.
 */
using System;
using H5;
using H5.Core;
using Mosaik.Core;
using Mosaik.FrontEnd.Admin;
using Mosaik.FrontEnd.Core;
using Mosaik.FrontEnd.Desktop;
using Mosaik.Helpers;
using Mosaik.Schema;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using TNT;
using Tesserae;
using UID;
using static H5.Core.dom;

namespace Mosaik.Components;

public sealed class AbbreviationsHub : IComponent
{
    private readonly SectionStack _stack;

    public AbbreviationsHub(SearchQuery? initialSearch = null)
    {
        var showEditOptions = CurrentUser.IsAdminOrHas(UserRole.Abbreviate);

        // The import button and the card commands capture refresh before searchArea exists, so it
        // starts as null and is assigned once the search area is built; the lambdas only run on
        // later clicks, which is why they use the null-forgiving operator.
        Action? refresh = null;

        var openImportButton = UI.Button(T.t("Import Abbreviations"))
            .NoWrap()
            .SetIcon(UIcons.FileAdd.Regular)
            .OnClickSpinWhile(async () =>
            {
                // The admin package is awaited first, so the teach modal is opened only after the
                // package load has finished.
                await AdminBridge.LoadAdminPackage();
                AdminBridge.ShowAbbreviationTeachModal(refresh!);
            });

        // The dictionary is cleared on every search, so it only holds the results currently shown;
        // Dictionary.Add throws if the same UID is rendered twice within one search.
        var renderedResultElements = new Dictionary<UID128, IComponent>();

        var searchArea = UI.SearchArea(true)
            .OnSearch(
                sr => renderedResultElements.Clear())
            .SearchBox(sb =>
                sb.Placeholder(T.t("Search Abbreviations")))
            .AppendToHeader(
                UI.If(showEditOptions, openImportButton, UI.Raw()))
            .Renderer(r =>
                r.WithEndpoint("abbreviations")
                .WithCustomizedRenderer(
                    (result, rendered) =>
                    {
                        // Registering the rendered component here is what lets the delete handler
                        // find and collapse this exact card; the card itself is returned unchanged
                        // as the displayed result.
                        renderedResultElements.Add(result.Node.UID, rendered);
                        return new ReplacedResult(rendered);
                    }
                    , keepPadding: true)
                .WithCardCustomizer((node, card) =>
                {
                    // Users without edit rights get plain cards with no extra commands.
                    if (!showEditOptions)
                        return;

                    // Only the first AbbreviatedAs value appears in the confirmation text, and
                    // "NULL" is shown when the array is missing or empty.
                    var abbreviatedAs = node.UnsafeGetAs<string[]>("AbbreviatedAs")?.FirstOrDefault() ?? "NULL";

                    var description = node.GetString("Description");

                    card.ExtraCommands = new[]
                    {
                        new CommandDefinition(T.t("Merge with another abbreviation"), "m+a", UIcons.Merge, () =>
                        {
                            OpenMergeModal(node.UID, refresh!).FireAndForget();
                        }),
                        new CommandDefinition(T.t("Delete"),  "d", UIcons.DeleteRed, () =>
                        UI.Dialog(T.t("Delete Abbreviation"), true)
                        .Content(UI.TextBlock(T.t($"Delete abbreviation {abbreviatedAs} for {description} ?")).Small())
                        .YesNo(() =>
                        {
                            // The delete runs as a fire-and-forget task, so the Yes handler
                            // returns at once; the request identifies the entry by its description
                            // string, not by its UID.
                            Task.Run(async () =>
                            {
                                try
                                {
                                    await REQ.New("nlp", "abbreviations")
                                    .WithParameter("description", description)
                                    .DeleteAsync();

                                    // After the server delete succeeds, the card fades and then
                                    // collapses 300 ms later, and the rest of the results stay as
                                    // they are.
                                    var renderedResult = renderedResultElements[node.UID];
                                    renderedResult.Fade(async () =>
                                    {
                                        await Task.Delay(300);
                                        renderedResult.Collapse();
                                    });
                                }
                                catch
                                {
                                    // Any exception in the try block ends up here, and the card
                                    // stays visible.
                                    UI.Toast().Error(
                                        T.t("Disallow Abbreviation"),
                                        T.t($"Failed to delete abbreviations for {description}"));
                                }
                            })
                            .FireAndForget();
                        },
                        () => { },
                        b => b.SetText("Delete").SetIcon("fal fa-trash-alt", "", false).Danger(),
                        b => b.SetText("Cancel")))
                    };
                }).WithoutRanking())
            .HS();

        refresh = () => searchArea.TriggerSearch();

        _stack = UI.SectionStack()
                    .MinHeight(100.percent())
                    .WS()
                    .P(32)
                    .Title(
                        UI.TextBlock(T.t("Abbreviations & Acronyms"))
                        .Medium()
                        .SemiBold()
                        .Secondary())
                    .Section(searchArea, true);

        // A caller-supplied query starts a search right away with that query.
        if (initialSearch is not null)
            searchArea.SearchFor(new SearchRequest("") { Query = initialSearch });

        _stack.Add(UI.TextBlock(T.t("💡 Tip: You can also search for abbreviations and their definitions on documents by typing them in UPPERCASE on the main search box")));
    }

    public HTMLElement Render() => _stack.Render();

    public static async Task OpenMergeModal(
        UID128 abbreviationToMergeIntoUID,
        Action refresh)
    {
        var abbreviationToMergeInto = await API.Nodes.GetAsync(abbreviationToMergeIntoUID);

        var abbreviatedAsValueToLookFor = abbreviationToMergeInto.UnsafeGetAs<string[]>("AbbreviatedAs")?.FirstOrDefault();

        // Candidates come from a text search on the first AbbreviatedAs value, limited to one page
        // of 10000 results.
        var possibleAbbreviationsToOffer = await API.Search.GetAsync(new SearchRequest("")
        {
            Query = new SearchQuery()
            {
                Value = abbreviatedAsValueToLookFor
            }
        }, 1, 10000, schemaEndpoints: ["abbreviations"]);

        // The text search can return loose matches, so this keeps only nodes other than the target
        // whose AbbreviatedAs contains an exact, case-sensitive match; for example, with target
        // "ML", a node with ["ML","M.L."] is kept and one with ["MLS"] is dropped.
        var abbreviationUIDsToOffer = possibleAbbreviationsToOffer.Results
            .Select(result => result.Node)
            .Where(node => node.UID != abbreviationToMergeIntoUID
                && (node.UnsafeGetAs<string[]>("AbbreviatedAs")?.Any(abbreviatedAs => abbreviatedAs == abbreviatedAsValueToLookFor) ?? false))
            .Select(node => node.UID)
            .ToArray();

        // Var(out saveButton) assigns the button while the modal is built, and the toggle handlers
        // only read it after that.
        Tesserae.Button? saveButton = null;

        // A set keeps each UID once, however often its toggle is switched.
        var selectedUIDsToMerge = new HashSet<UID128>();

        // This search area has no search box and shows only the candidate UIDs passed through
        // TargetUIDs.
        var searchArea = UI.SearchArea(true)
            .NoSearchBox()
            .Renderer(r =>
                r.WithEndpoint("abbreviations")
                .WithNoResultsMessage(searchRequest => UI.TextBlock(T.t("There are no abbreviations with the same 'Abbreviated As' value that may be merged into this one")))
                .WithCustomizedRenderer((result, rendered) =>
            {
                var merge = T.t("Merge");
                var doNotMerge = T.t("Don't merge");

                var mergeOption = UI.Toggle(merge, doNotMerge)
                    .Width(150.px())
                    .OnChange((toggle, _) =>
                    {
                        if (toggle.IsChecked)
                            selectedUIDsToMerge.Add(result.Node.UID);
                        else
                            selectedUIDsToMerge.Remove(result.Node.UID);

                        // The button starts disabled and stays enabled only while at least one
                        // candidate is selected.
                        saveButton!.Disabled(!selectedUIDsToMerge.Any());
                    })
                    .PaddingTop(6.px());

                var container = UI.HStack()
                    .Children(mergeOption, rendered.Grow())
                    ;

                // The toggle and the card are wrapped in a row that replaces the plain card in the
                // results.
                return new ReplacedResult(container, rendered);
            }, keepPadding: true)
            .WithoutRanking())
            .SearchFor(new SearchRequest("")
            {
                TargetUIDs = abbreviationUIDsToOffer
            });

        UI.Modal(T.t("Select Abbreviations to merge"))
                .Width(80.vw())
                .Height(80.vh())
                .Var(out var modal)
                .LightDismiss()
                .Content(
                    UI.Stack(Stack.Orientation.Vertical)
                        .Children(
                            searchArea.Height(10.px()).Grow(1),
                            UI.HStack()
                                .P(16)
                                .Children(
                                    UI.Button(T.t("Save"))
                                        .SetIcon(UIcons.FloppyEdit.Regular)
                                        .Primary()
                                        .Disabled()
                                        .Var(out saveButton)
                                        .OnClick(() => Save()),

                                    UI.Button(T.t("Cancel")).OnClick(() => modal.Hide())
                                ))
                        .S()
                        .P(8))
                .Show();

        // Posts the selected UIDs to the merge endpoint for the target while the button shows a
        // spinner; if the post throws, the notification, refresh and hide steps are skipped and
        // the modal stays open.
        void Save()
        {
            saveButton!
                .SpinWhile(
                    async () =>
                    {
                        await REQ.New("nlp", "abbreviations", "merge", abbreviationToMergeIntoUID)
                        .WithBody(selectedUIDsToMerge)
                        .PostAsync();

                        // The merged sources are reported locally as deleted nodes.
                        API.Nodes.OnNodesDeleted(selectedUIDsToMerge.ToArray());

                        refresh();
                        modal.Hide();
                    }
                 );
        }
    }
}
