/*
 * Builds an embedded search area: a search box, an optional facets bar and a results pane stacked
 * vertically, with every search the box raises handed to a SearchRenderer as its request. Create
 * is the base builder, and CreateWithoutSearchBox returns only the styled results pane.
 * CreateForSimilarityAsync calls Create without ranking, then adds its own ranking button whose
 * options include cosine similarity when the API lists similarity indexes for the node type. It
 * also registers a search handler that completes the similarity part of each request. The ranking
 * modifiers map each sort mode to an action that sets that mode on the search box, passing along
 * the renderer's current request.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Mosaik.Schema;
using Tesserae;

namespace Mosaik.Helpers
{
    internal static class EmbeddedSearchArea
    {
        /// <summary>
        /// The two customize callbacks run right after their objects are created, before HasRanking
        /// is read and before facets are rendered, so anything they set is already in place for
        /// those steps.
        /// </summary>
        public static (Tesserae.IComponent Renderer, SearchRenderer Search, Mosaik.FrontEnd.Desktop.SearchBoxComponent SearchBox)
            Create(FacetDisplayOptions facets, Action<Mosaik.FrontEnd.Desktop.SearchBoxComponent> customizeSearchBox = null, Action<SearchRenderer> customizeSearch = null, bool allowToggleQuickFilters = false, bool withRanking = true)
        {
            var searchBox = new Mosaik.FrontEnd.Desktop.SearchBoxComponent(new Tesserae.Parameters(), false);
            customizeSearchBox?.Invoke(searchBox);

            // search/render area for search-ui
            SearchRenderer search = SearchRenderer.New();
            customizeSearch?.Invoke(search);

            Tesserae.Button rankingElement = null;
            // The ranking button and its sort options are added only when the renderer supports
            // ranking, and the caller does not add its own.
            if (withRanking && search.HasRanking) {
                // The button starts with the NewestAdded icon, one of the modes that
                // GetDefaultRankingModifiers always includes.
                rankingElement =
                        Tesserae.UI.Button()
                    .W(36).H(36)
                    .SetIcon(SearchRenderer.GetTextAndIconFor(SortModeEnum.NewestAdded).Icon)
                    ;
                // Passing the renderer lets SortQuery be offered when the renderer supports it,
                // and lets each action read the renderer's current request when it is clicked.
                var rankingModifiers = GetDefaultRankingModifiers(searchBox, search);
                search.WithRanking(rankingElement, rankingModifiers);
                searchBox.AppendToSearchBox(rankingElement);
            }

            // The results pane becomes a growing, shrinkable flex column with hidden overflow, so
            // it stays inside the stack's height instead of pushing the page longer.
            var pane = search.ResultsContainer;
            pane.Render().classList.add("flex-grow-1", "flex-shrink-1", "w-100", "d-flex", "flex-column");
            pane.Render().style.overflow = "hidden";

            Tesserae.IComponent facetsSideBar = null;
            if (facets == FacetDisplayOptions.RenderFacets)
            {
                facetsSideBar = search.RenderFacets();
                if (allowToggleQuickFilters)
                {
                    // A button in the search box hides the quick filters (the facets bar) and
                    // shows them again; the bar sits in a holder so its own show/collapse stays.
                    var quickFilters = Tesserae.UI.VStack().Children(facetsSideBar);
                    // The closure keeps this flag and starts it as true because the bar is visible
                    // when built. The first click sets it to false and collapses the holder, and
                    // the next click shows it again.
                    var shown = true;
                    var btnToggle = UI.SearchBoxButton(Tesserae.UIcons.Filter).Tooltip(TNT.T.t("Hide or show the filters"));
                    btnToggle.OnClick(() =>
                    {
                        shown = !shown;
                        if (shown) quickFilters.Show(); else quickFilters.Collapse();
                    });
                    searchBox.AppendToSearchBox(btnToggle);
                    facetsSideBar = quickFilters;
                }
            } else
            {
                // An empty placeholder gives the stack below a non-null child to call WS() on.
                facetsSideBar = Tesserae.UI.Empty();
            }

            searchBox.OnSearch(sr =>
            {
                search.WithRequest(sr).BeginSearch();
            });
            searchBox.SetParentRenderer(search);

            // select pane to render
            var renderer = Tesserae.UI.VStack().S().Children(
                        searchBox, facetsSideBar.WS(),
                        pane.WS().H(10).Grow(1)
                                );

            return (renderer, search, searchBox);
        }

        /// <summary>
        /// Creates no search box, facets or ranking button, so searches only start through the
        /// returned SearchRenderer.
        /// </summary>
        public static (Tesserae.IComponent Renderer, SearchRenderer Search) CreateWithoutSearchBox(Action<SearchRenderer> customizeSearch = null)
        {
            SearchRenderer search = SearchRenderer.New();
            customizeSearch?.Invoke(search);

            var pane = search.ResultsContainer;
            pane.Render().classList.add("flex-grow-1", "flex-shrink-1", "w-100", "d-flex", "flex-column");
            pane.Render().style.overflow = "hidden";
                        
            // select pane to render
            var renderer = pane.S();

            return (renderer, search);
        }

        /// <summary>
        /// The similarity index lookup is awaited before returning, so the caller gets the area
        /// only after the ranking options are complete.
        /// </summary>
        public static async Task<(Tesserae.IComponent Renderer, SearchRenderer Search, Mosaik.FrontEnd.Desktop.SearchBoxComponent SearchBox)>
            CreateForSimilarityAsync(FacetDisplayOptions facets, string nodetype, Action<SearchRequest> requestModifier, Action<Mosaik.FrontEnd.Desktop.SearchBoxComponent> customizeSearchBox = null, Action<SearchRenderer> customizeSearch = null, int initialRankingIndex = 3)
        {
            // Create's search handler is replaced below, and Create adds no ranking button: the
            // steps below add the one with the similarity option.
            var (pane, search, searchBox) = Create(facets, customizeSearchBox, customizeSearch, withRanking: false);

            Tesserae.Button rankingElement = null;
            if (search.HasRanking) {
                rankingElement =
                        Tesserae.UI.Button()
                    .W(36).H(36)
                    .SetIcon(SearchRenderer.GetTextAndIconFor(SortModeEnum.NewestAdded).Icon)
                    ;
                var rankingModifiers = GetDefaultRankingModifiers(searchBox, search);
                // The similarity entry must be added to the dictionary before WithRanking receives
                // it, or the button would offer only the default modes.
                await AppendSimilarityRanking(nodetype, searchBox, rankingModifiers, search);
                search.WithRanking(rankingElement, rankingModifiers);
                searchBox.AppendToSearchBox(rankingElement);
            }

            searchBox.OnSearch(sr => {
                // Filling in an empty SimilarityRanking lets requestModifier and the check below
                // read it without null tests. If SimilarTo is still empty after the modifier, the
                // sort falls back to NewestAdded, so a request with an empty list is never ranked
                // by similarity.
                sr.SimilarityRanking = sr.SimilarityRanking ?? new SimilarityRanking();
                requestModifier?.Invoke(sr);
                if (sr.SimilarityRanking.SimilarTo == null || !sr.SimilarityRanking.SimilarTo.Any()) {
                    sr.SortMode = SortModeEnum.NewestAdded;
                }
                search.WithRequest(sr).BeginSearch();
            });

            return (pane, search, searchBox);
        }

        /// <summary>
        /// When the node type has no similarity indexes, the dictionary is left unchanged and no
        /// similarity option appears. Otherwise the action passes the UIDs of every index found.
        /// </summary>
        private static async Task AppendSimilarityRanking(string nodeType, Mosaik.FrontEnd.Desktop.SearchBoxComponent searchBox, Dictionary<SortModeEnum, Action> rankingModifiers, SearchRenderer search)
        {
            var similarityIndexes = await Mosaik.API.Indexes.AvailableSimilarityIndicesFor(nodeType);
            if (similarityIndexes.Any())
            {
                var indexUIDs = similarityIndexes.Select(i => i.UID).ToArray();
                rankingModifiers[SortModeEnum.CosineSimilarity] = () => searchBox.SetSortMode(SortModeEnum.CosineSimilarity, indexUIDs, true, search?.GetCurrentRequestIfAny());
            }
        }

        /// <summary>
        /// Without a renderer, SortQuery is never offered and every action passes null as the
        /// current request.
        /// </summary>
        internal static Dictionary<SortModeEnum, Action> GetDefaultRankingModifiers(Mosaik.FrontEnd.Desktop.SearchBoxComponent searchBox) => GetDefaultRankingModifiers(searchBox, null);

        /// <summary>
        /// Returns a new dictionary on each call. SortQuery is added only for a renderer with
        /// HasSortQueryRanking, and NewestAdded, NewestCreated and Relevant are always added. Each
        /// action reads the current request when invoked rather than when built, and the
        /// null-conditional keeps that working when no renderer was given.
        /// </summary>
        internal static Dictionary<SortModeEnum, Action> GetDefaultRankingModifiers(Mosaik.FrontEnd.Desktop.SearchBoxComponent searchBox, SearchRenderer search) {
            Dictionary<SortModeEnum, Action> rankingModifiers = new Dictionary<SortModeEnum, Action>();
            if(search != null && search.HasSortQueryRanking) {
                rankingModifiers[SortModeEnum.SortQuery] = () => searchBox.SetSortMode(SortModeEnum.SortQuery, null, true, search?.GetCurrentRequestIfAny());
            }
            rankingModifiers[SortModeEnum.NewestAdded] = () => searchBox.SetSortMode(SortModeEnum.NewestAdded, null, true, search?.GetCurrentRequestIfAny());
            rankingModifiers[SortModeEnum.NewestCreated] = () => searchBox.SetSortMode(SortModeEnum.NewestCreated, null, true, search?.GetCurrentRequestIfAny());
            rankingModifiers[SortModeEnum.Relevant] = () => searchBox.SetSortMode(SortModeEnum.Relevant, null, true, search?.GetCurrentRequestIfAny());
            return rankingModifiers;
        }
    }
}
