/*
 * Builds a page for searching data marked obsolete. The constructor builds a vertical stack once,
 * holding a deferred card with a faceted search area. Render returns that stack. When a search
 * finds nothing, NoResults picks the message shown.
 */
using System;
using static H5.Core.dom;
using Mosaik.API;
using Mosaik.Helpers;
using Mosaik.Schema;
using Tesserae;
using static TNT.T;
using static Mosaik.UI;

namespace Mosaik.Components
{
    public class ObsoletePage : IComponent
    {
        private readonly IComponent _container;

        public ObsoletePage(Parameters state = null)
        {

            _container = Stack(Stack.Orientation.Vertical)
                .S()
                .Background("var(--tss-secondary-background-color)")
                .P(32)
                .Children
                (
                    CreateSearch()
                );
        }

        /// <summary>
        /// Each search is limited to the targets of outgoing "_HasObsoleted" edges from the
        /// obsolete flag node, taking all of them. The card's 100px base height with Grow(1) lets
        /// it stretch to fill the rest of the page.
        /// </summary>
        IComponent CreateSearch()
        {
            return Defer(async () =>
            {
                return VStack()
                    .S()
                    .Children
                    (
                        TextBlock(t("Obsolete"))
                            .Secondary()
                            .SemiBold()
                            .Medium()
                            .PB(16),

                        Card(SearchArea(true)
                                .WithFacets()
                                .SearchBox(s => s.Placeholder(t("Search on obsolete data")))
                                .Renderer(r => r.WithNoResultsMessage(s => NoResults(s)))
                                .OnSearch(sr => sr.WithTargetQuery(Query.StartAt(NodeFlags.ObsoleteFlagUID).Out(null, "_HasObsoleted").TakeAll()))
                                .S())
                            .Height(100.px())
                            .Grow(1)
                            .NoAnimation()
                    );
            }).S();

        }

        IComponent NoResults(SearchRequest searchRequest)
        {
            // A null query or a blank one means nothing was typed, so an empty result means no
            // node is marked obsolete at all.
            if (string.IsNullOrWhiteSpace(searchRequest.Query?.Value))
                return CenteredCardWithBackground(TextBlock(t("Nothing has been marked as obsolete yet...")).NoWrap());

            return CenteredCardWithBackground(TextBlock(t($"No results for your search")).NoWrap());
        }

        public HTMLElement Render() => _container.Render();


    }
}
