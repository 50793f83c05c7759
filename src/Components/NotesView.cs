/*
 * Builds the notes page: a hub header with a "New Note" button above a deferred section that holds
 * a search area limited to note nodes. The static field points at that deferred section only while
 * it is mounted, so the static Refresh can re-render the current notes list from elsewhere and
 * does nothing when no notes page is on screen. When a search has no results and the query is
 * empty, an onboarding panel with another create button is shown instead.
 */
using System;
using System.Linq;
using Mosaik.FrontEnd;
using Mosaik.Schema;
using Tesserae;
using TNT;

namespace Mosaik.Components
{
    public class NotesView : IComponent
    {
        readonly IComponent _container;
        /// <summary>
        /// Shared by all instances; set on mount and reset to null on removal, which is why Refresh
        /// uses a null-conditional call.
        /// </summary>
        static IDefer _rendereredDefered = null;

        public static void Refresh()
        {
            _rendereredDefered?.Refresh();
        }

        public NotesView()
        {
            var createButton = UI.Button(T.t("New Note")).NoWrap()
                .Class("space-command")
                .NoMinSize()
                .SetIcon(UIcons.Plus)
                .OnClickSpinWhile(async () =>
                {
                    // The button keeps spinning until the note exists on the server; only then
                    // does it navigate to the new node's route.
                    var nodeUID = await API.Notes.NewAsync();
                    Router.Navigate(DefaultRoutes.Node(nodeUID));
                });

            var defered = UI.Defer(async () => Create());

            var create = UI.HubStack(T.t("Notes"), "#/notes", "#/", null, createButton)
                    .Section(defered);

            // Registering on mount keeps the static field pointing at a section that is actually
            // displayed; a later-mounted view overwrites it.
            defered.WhenMounted(() =>
            {
                _rendereredDefered = defered;
                defered.WhenRemoved(() =>
                {
                    _rendereredDefered = null;
                });
            });

            this._container = create;
        }

        IComponent Create()
        {
            // The facet is reapplied in OnSearch so each search, including the initial one started
            // by TriggerSearch, is restricted to notes.
            return UI.SearchArea(true)
                .WithFacets()
                .OnSearch(sr =>
                {
                    // show only notes
                    sr.SetBeforeTypesFacet(new string[] { Concepts._Note });
                })
                .Renderer(r => r.WithSelection().WithNoResultsMessage(sr =>
                {
                    // If the user has not typed any search query, show a different screen
                    if (string.IsNullOrEmpty(sr.Query.Value))
                        return EmptyNotes();

                    // With a non-empty query no replacement component is supplied here.
                    return null;
                }))
                .TriggerSearch();
        }


        IComponent EmptyNotes()
        {
            // The four benefit texts are matched by position with the four icons and the four
            // colors that follow.
            return UI.EmptyBenefits(T.t("Create your first note to start"), "./assets/img/icons/docs.svg",

                T.t("Easy note-taking interface"),
                T.t("Search your notes in one place"),
                T.t("Create new notes from the command bar"),
                T.t("Organize your notes using spaces"),
                UI.Class(UI.Button(T.t("Create a note")), "onboarding-action").MinWidth(180.px()).Primary().OnClickSpinWhile(async () =>
                {
                    // This button creates the note through the desktop note renderer, unlike the
                    // header button, which calls API.Notes.NewAsync and navigates itself.
                    await FrontEnd.Desktop._NoteRenderer.NewNote();
                }),
                UIcons.Comment,
                UIcons.Comment,
                UIcons.Comment,
                UIcons.Comment,
                "var(--tss-success-background-color)",
                "var(--tss-success-background-color)",
                "var(--tss-success-background-color)",
                "var(--tss-success-background-color)"
                );
        }

        public H5.Core.dom.HTMLElement Render() => _container.Render();
    }
}
