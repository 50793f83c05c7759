/*
 * Renders "_Collection" nodes. The preview shows a recently-added view when the parameters carry
 * "added-since", and the full view otherwise, both sized 80vw by 80vh. The full view is deferred
 * while it asks whether any similarity index exists for _FileEntry. If one does, it shows a pivot
 * with the collection contents and a "Similar" search; if not, it shows the contents alone.
 * Contents are found by following _CollectionOf edges out of the collection node.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Mosaik.Helpers;
using Mosaik.FrontEnd;
using Mosaik.Schema;
using Tesserae;
using static TNT.T;
using UID;

namespace Mosaik.Components.Nodes
{
    class _CollectionRenderer : INodeRenderer
    {
        public string NodeType => "_Collection";

        public string DisplayName => t("Collection");

        public string LabelField => nameof(Schema._Collection.Name);

        public string Color => "#43c1cc";

        public string Icon => "list-alt";

        /// <summary>
        /// Parameter key whose value must be a date string accepted by DateTime.Parse, because
        /// CreateViewRecentlyAdded parses it.
        /// </summary>
        public const string ADDED_SINCE_PARAM = "added-since";

        public CardContent CompactView(Node node)
        {
            // The compact card has only a header and no body.
            return Mosaik.UI.CardContent(Mosaik.UI.Header(this, node), null);
        }

        public Task<CardContent> PreviewAsync(Node node, Parameters state)
        {
            // A null parameter set, or one without the added-since key, falls through to the full
            // collection view.
            if (state != null && state.ContainsKey(ADDED_SINCE_PARAM))
            {
                return Task.FromResult(Mosaik.UI.CardContent(Mosaik.UI.Header(this, node), CreateViewRecentlyAdded(node, state))
                   .PreviewWidth(80.vw())
                   .PreviewHeight(80.vh()));
            }

            return Task.FromResult(Mosaik.UI.CardContent(Mosaik.UI.Header(this, node), CreateView(node))
                .PreviewWidth(80.vw())
                .PreviewHeight(80.vh()));
        }

        /// <summary>
        /// Empty-state used by the recently-added view; NoContent below is the empty-state for the
        /// full contents.
        /// </summary>
        static IComponent NoRecentContent(SearchRequest request)
        {
            return SearchRenderer.CreateNoResults(request, 
                noResultsIconURL: "./assets/img/icons/no-results.svg", 
                message: t("Nothing to see here"));
        }

        static IComponent NoContent(SearchRequest request)
        {
            return SearchRenderer.CreateNoResults(request, 
                noResultsIconURL: "./assets/img/icons/no-results.svg", 
                message: t("Your collection is empty"));
        }

        public async Task<IComponent> ViewAsync(Node node, Parameters state)
        {
            return (await PreviewAsync(node, state))
                .Merge();
        }

        /// <summary>
        /// The added-since value is parsed inside OnSearch, so it is read again on each search run.
        /// OutWhere passes a null target type, so members of any type linked by _CollectionOf
        /// qualify.
        /// </summary>
        IComponent CreateViewRecentlyAdded(Node node, Parameters state)
        {
            var searchArea = Mosaik.UI.SearchArea(allowToggleQuickFilters: true)
                .WithFacets()
                .Renderer((r) => r.WithNoResultsMessage(NoRecentContent))
                .OnSearch((sr) => sr.WithTargetQuery(API.Query.StartAt(node.UID)
                    .OutWhere(targetNodeType: null, edgeType: new[] { nameof(Schema._CollectionOf) }, addedSince: DateTime.Parse(state[ADDED_SINCE_PARAM]))
                    .TakeAll()));

            // Layout is a title, then the search area, which starts at 100px and grows to fill the
            // height, then a row where a growing spacer pushes the "View all" link to the right.
            // That link opens the collection node's own route.
            return Tesserae.UI.VStack().S()
                .Children(
                Tesserae.UI.TextBlock("Recently Added").SemiBold(),
                searchArea
                    .PT(8.px())
                    .Height(100.px())
                    .Grow(1),
                    Tesserae.UI.HStack()
                    .PT(8.px())
                    .WS()
                    .Children(
                    Tesserae.UI.Raw().W(1).Grow(1),
                    Tesserae.UI.Link("#/node/" + node.UID, Tesserae.UI.Button("View all")
                    .SetIcon(UIcons.ArrowRight)
                    .Primary())));
        }

        IComponent CollectionContent(Node node)
        {
            return Mosaik.UI.SearchArea(allowToggleQuickFilters: true)
                .WithFacets()
                .Renderer((r) => r.WithNoResultsMessage(NoContent))
                .OnSearch((sr) => sr.WithTargetQuery(API.Query.StartAt(node.UID)
                    .Out(edgeType: nameof(Schema._CollectionOf))
                    .TakeAll()));
        }

        IComponent CreateView(Node node)
        {
            return Tesserae.UI.Defer(async () =>
            {
                // At least one available index is required before the "Similar" pivot is offered.
                var indexes = await API.Indexes.AvailableSimilarityIndicesFor(nameof(Schema._FileEntry));

                if (indexes.Any())
                {
                    return Tesserae.UI.Pivot()
                        .Pivot("content", Mosaik.UI.PivotTitle("Content"), () => CollectionContent(node))
                        .Pivot("similar", Mosaik.UI.PivotTitle("Similar"), () =>
                        {
                            // The similar search limits types to _FileEntry and excludes the
                            // collection's members and the collection itself. It ranks results by
                            // similarity to those same members, so it suggests files not yet in
                            // the collection.
                            return Mosaik.UI.SimilarSearchArea(nameof(Schema._FileEntry), true)
                            .WithFacets()
                            .OnSearch((sr) => sr.SetBeforeTypesFacet(nameof(Schema._FileEntry))
                                .WithExcludeQuery(API.Query.StartAt(node.UID)
                                    .Out(edgeType: nameof(Schema._CollectionOf))
                                    .TakeAll())
                                .WithExcludeUIDs(new[] { node.UID })
                                .WithSimilarityRanking(new SimilarityRanking()
                                    .WithSimilarTo(API.Query.StartAt(node.UID)
                                            .Out(edgeType: nameof(Schema._CollectionOf))
                                            .TakeAll())))
                            .S();
                        });
                }

                return CollectionContent(node);
            });
        }
    }
}
