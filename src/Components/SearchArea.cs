/*
 * Wraps a search box, a result renderer and optional facets into one component that can be
 * embedded elsewhere. Fluent setup methods collect settings and callbacks before rendering, and
 * most of them throw once the component has rendered. Render builds the inner UI only once,
 * through CreateSearchArea, and caches the element. CreateSearchArea wires the search box to the
 * renderer: searches start the renderer, facet changes and results update the box, and an AI
 * toggle button reacts to each first page. SearchFor and TriggerSearch either act at once or defer
 * the search until the first render.
 */
using Mosaik.Schema;
using Mosaik.FrontEnd.Desktop;
using System;
using System.Collections.Generic;
using Tesserae;
using Mosaik.Helpers;

namespace Mosaik.Components
{
    // Encapsulates a search area with a search box and results, ready to be injected into
    // a larger element such as a tab or a window.
    public class SearchArea : IComponent
    {   
        /// <summary>
        /// A non-null value marks the component as rendered, which the guard methods and
        /// AppendToHeader check.
        /// </summary>
        private H5.Core.dom.HTMLElement _innerElement = null;
        private Mosaik.FrontEnd.Desktop.SearchBoxComponent _searchBox;
        
        private FacetDisplayOptions _facetsOptions;
        private bool _triggerOnRender;
        private SearchRenderer _searchRenderer;
        private Action<SearchRequest> _searchRequestModifier;

        /// <summary>
        /// Reads from the renderer, which is only assigned during rendering.
        /// </summary>
        public int ResultsCount { get => this._searchRenderer.ResultsCount; }

        internal SearchRenderer GetRenderer() => _searchRenderer;

        private Action<SearchBoxComponent> _customizeSearchBox = null;
        private Action<SearchRenderer> _customizeSearchRenderer = null;
        /// <summary>
        /// Holds header components added before rendering. Once they are moved into the search box
        /// the list is set to null, and later additions go straight to the box.
        /// </summary>
        private List<IComponent> _headerExtraElements = new List<IComponent>();
        private bool _withoutSearchBox = false;

        /// <summary>The search box gets a button that hides and shows the quick filters.</summary>
        internal bool AllowToggleQuickFilters { get; set; }

        /// <summary>
        /// By default, rendering starts a search as soon as the search box exists.
        /// </summary>
        public SearchArea(bool triggerSearchOnFirstRender = true)
        {
            _facetsOptions = FacetDisplayOptions.NoFacets;
            _triggerOnRender = triggerSearchOnFirstRender;
        }

        private void ThrowIfAlreadyRendered(string methodName)
        {
            if (_innerElement != null)
            {
                H5.Core.dom.console.log($"Can only call {methodName} before the component is rendered");
                throw new Exception($"Can only call {methodName} before the component is rendered");
            }
        }

        private void ThrowIfWithoutSearchBox(string methodName)
        {
            if (_innerElement != null)
            {
                H5.Core.dom.console.log($"Method {methodName} not available for search areas without a search box");
                throw new Exception($"Method {methodName} not available for search areas without a search box");
            }
        }

        // Sets the area to not show any facets
        public SearchArea NoFacets()
        {
            ThrowIfAlreadyRendered(nameof(NoFacets));

            _facetsOptions = FacetDisplayOptions.NoFacets;
            return this;
        }

        // Sets the area to display a facet area on its left side
        public SearchArea WithFacets()
        {
            ThrowIfAlreadyRendered(nameof(WithFacets));
            ThrowIfWithoutSearchBox(nameof(WithFacets));

            _facetsOptions = FacetDisplayOptions.WithFacets;
            return this;
        }

        // Adds a function that will be called after the search box is rendered
        public SearchArea SearchBox(Action<SearchBoxComponent> customizeSearchBox)
        {
            ThrowIfAlreadyRendered(nameof(SearchBox));
            ThrowIfWithoutSearchBox(nameof(SearchBox));

            // Callbacks are chained rather than replaced, so every customization registered runs
            // in the order added.
            if (_customizeSearchBox == null)
            {
                _customizeSearchBox = customizeSearchBox;
            }
            else
            {
                var old = _customizeSearchBox;
                _customizeSearchBox = sr => { old(sr); customizeSearchBox(sr); };
            }

            return this;
        }

        // Adds a function that will be called after any search request is enqueued
        public SearchArea OnSearch(Action<SearchRequest> searchRequest)
        {
            ThrowIfAlreadyRendered(nameof(SearchBox));
            ThrowIfWithoutSearchBox(nameof(SearchBox));

            if (_searchRequestModifier == null)
            {
                // After the caller's action, the save button is updated with the modified request,
                // passing false; facet changes pass true instead.
                _searchRequestModifier = sr => { searchRequest(sr); _searchBox.UpdateSaveButton(sr, false); };
            }
            else
            {
                var old = _searchRequestModifier;
                _searchRequestModifier = sr => { old(sr); searchRequest(sr); _searchBox.UpdateSaveButton(sr, false); };
            }

            return this;
        }

        /// <summary>
        /// Wraps a bare node in a hit with no highlights so it uses the same rendering as a search
        /// result.
        /// </summary>
        internal IComponent RenderNodeAsResult(Node node, int maxContentHeight = -1) => _searchRenderer.RenderSearchHit(new SearchHit()
        {
            Node = node,
            Highlights = System.Array.Empty<TextAndUID>()
        }, maxContentHeight: maxContentHeight);

        public SearchArea SearchFor(SearchRequest searchRequest)
        {
            if (_withoutSearchBox)
            {
                Render();
                _searchRenderer.WithRequest(searchRequest).BeginSearch();
            }
            else
            {
                if (_searchBox == null)
                {
                    // Turns off the render-time search so the request set on the next line is the
                    // only search started.
                    _triggerOnRender = false;
                    Render();
                }
                // Sets the request on the box and lets the box start the search, so box state and
                // results match.
                _searchBox.SetRequest(searchRequest, triggerSearch: true);

            }
            return this;
        }

        // Searches for a saved search request
        internal SearchArea SearchForFromSavedSearch(SearchRequest searchRequest)
        {
            if (_withoutSearchBox)
            {
                Render();
                _searchRenderer.WithRequest(searchRequest).BeginSearch();
            }
            else
            {
                if (_searchBox == null)
                {
                    _triggerOnRender = false;
                    Render();
                }
                // Same flow as SearchFor, but the box is loaded through its saved-search method.
                _searchBox.SetSavedSearchRequest(searchRequest, triggerSearch: true);
            }
            return this;
        }

        // Disables the search box and the search renderer will have to be set to a custom request
        public SearchArea NoSearchBox()
        {
            ThrowIfAlreadyRendered(nameof(NoSearchBox));

            _withoutSearchBox = true;
            // The search box customization is discarded because no box will be created.
            _customizeSearchBox = null; // Makes no sense anyway
            return this;
        }

        // Adds a function that will be called after the search renderer is rendered
        public SearchArea Renderer(Action<SearchRenderer> customizeSearchRenderer)
        {
            ThrowIfAlreadyRendered(nameof(Renderer));
            
            if (_customizeSearchRenderer == null)
            {
                _customizeSearchRenderer = customizeSearchRenderer;
            }
            else
            {
                var old = _customizeSearchRenderer;
                _customizeSearchRenderer = sr => { old(sr); customizeSearchRenderer(sr); };
            }

            return this;
        }

        public H5.Core.dom.HTMLElement Render()
        {
            // Only the first call builds the area; later calls return the cached element.
            _innerElement = _innerElement ?? CreateSearchArea().Render();
            return _innerElement;            
        }

        public SearchArea AppendToHeader(IComponent component)
        {
            // After rendering, the component goes straight to the live search box; before
            // rendering, it is queued for CreateSearchArea.
            if (_innerElement != null)
            {
                _searchBox.AppendToSearchBox(component);
            }
            else
            {
                _headerExtraElements.Add(component);
            }
            return this;
        }

        // Triggers the initial search
        public SearchArea TriggerSearch()
        {
            if (_withoutSearchBox)
            {
                throw new Exception("For search areas without a search box, use the method SearchFor with a request instead");
            }

            // If already rendered, search now; otherwise mark the search to run during the first
            // render.
            if (_innerElement != null)
            {
                _searchBox.TriggerSearch();
            }
            else
            {
                _triggerOnRender = true;
            }

            return this;
        }

        public SearchArea InitializeFromRoute(Parameters state)
        {
            // Only a route state containing a "query" key becomes a search; other states leave the
            // area as it is.
            if (state != null && state.ContainsKey("query"))
            {
                var request = SearchRequest.FromParameters(state);
                SearchFor(request);                
            }

            return this;
        }

        private IComponent CreateSearchArea()
        {
            SearchBoxComponent searchBox = null;

            IComponent result;

            if (_withoutSearchBox)
            {
                (result, var search) = EmbeddedSearchArea.CreateWithoutSearchBox(_customizeSearchRenderer);
                _searchRenderer = search;
            }
            else
            {
                (result, var search, searchBox) = EmbeddedSearchArea.Create(_facetsOptions, _customizeSearchBox, _customizeSearchRenderer, AllowToggleQuickFilters);
                _searchRenderer = search;

                if (_headerExtraElements.Count > 0)
                {
                    // The queue is reversed in place, so the most recently added component is
                    // appended to the box first.
                    _headerExtraElements.Reverse();
                    foreach (var extra in _headerExtraElements)
                    {
                        searchBox.AppendToSearchBox(extra);
                    }
                    _headerExtraElements = null;
                }

                _searchBox = searchBox;


                if (_searchRequestModifier != null)
                {                    
                    // This hook is installed only when OnSearch callbacks exist. Each search sets
                    // the box's parent renderer, runs the callbacks on the request, then starts
                    // the renderer with it.
                    _searchBox.OnSearch(sr => { _searchBox.SetParentRenderer(_searchRenderer); _searchRequestModifier(sr); _searchRenderer.WithRequest(sr).BeginSearch(); });
                }
                // Facet changes made inside the renderer update the save button with true.
                _searchRenderer.OnFacetsChanged(sr => _searchBox.UpdateSaveButton(sr, true));
                _searchRenderer.WithResultsCount((resultsCount, itemName) => searchBox.SetResultsCount(resultsCount, itemName));
                // The AI toggle is added only when vector search is available and not disabled,
                // and it starts collapsed.
                if (App.InterfaceSettings.HasVectorSearch && !App.InterfaceSettings.DisableAISearch)
                {
                    string iconEnabled = $"{Tesserae.UIcons.MagicWandSparkles} search-box-transparent-icon search-box-font-icon";
                    string iconDisabled = $"{Tesserae.UIcons.MagicWandSparklesCross} search-box-transparent-icon search-box-font-icon";
                    var btnAI = UI.SearchBoxButton(Tesserae.UIcons.MagicWandSparkles).Collapse();
                    searchBox.AppendBeforeSearchButton(btnAI);

                    // Visibility and behaviour are recomputed from each first page of results, so
                    // the button follows the request that produced them.
                    _searchRenderer.OnFirstPage(results =>
                    {
                        // Shown only when the request has vector search types or runs in
                        // vector-only mode; otherwise it is collapsed again.
                        if ((results.Request.VectorSearchTypes != null && results.Request.VectorSearchTypes.Length > 0) || results.Request.VectorSearchMode == VectorSearchMode.VectorSearchOnly)
                        {
                            btnAI.Show();
                            if (results.Request.VectorSearchMode == VectorSearchMode.VectorSearchOnly)
                            {
                                btnAI.RemoveClass("ai-search-enabled");
                                btnAI.SetIcon(iconDisabled).Tooltip(TNT.T.t("AI Search is disabled, click to enable"));
                                // Ctrl-click switches to vector search with filters; a plain click
                                // returns to normal mode.
                                btnAI.OnClick((b, e) => searchBox.TriggerSearch(modifyRequest: r => r.VectorSearchMode = e.ctrlKey ? Schema.VectorSearchMode.VectorSearchWithFilters : Schema.VectorSearchMode.Normal));
                            }
                            else
                            {
                                btnAI.SetIcon(iconEnabled).Tooltip(TNT.T.t("AI Search is enabled, click to disable"));
                                btnAI.Class("ai-search-enabled");
                                // Clicking while AI search is on runs the search again in
                                // vector-only mode.
                                btnAI.OnClick(() => searchBox.TriggerSearch(modifyRequest: r => r.VectorSearchMode = VectorSearchMode.VectorSearchOnly));
                            }
                        }
                        else
                        {
                            btnAI.Collapse();
                            btnAI.RemoveClass("ai-search-enabled");
                        }
                    });
                }

                // Runs last, after all hooks are attached, so the initial search goes through
                // them.
                if (_triggerOnRender)
                {
                    _searchBox.TriggerSearch();
                }
            }

            return result;
        }
    }
}
