using System;
using System.Collections.Generic;
using Tesserae;
using static Tesserae.UI;
using static H5.Core.dom;
using Mosaik.Helpers;
using Mosaik.Schema;
using Mosaik.FrontEnd.Desktop;
using System.Threading.Tasks;

namespace Mosaik.Components
{
    /// <summary>
    /// Same as <see cref="SearchArea"/>, but defers the search design to the node editor of the provided
    /// node type. This allows the customization of the search request performed, and to mix the results
    /// into other content.
    /// </summary>
    public class SimilarSearchArea : IComponent
    {
        private IDefer _deferredSearchArea;
        private bool _isRendered = false;
        private HTMLElement _headerElement = null;
        private SearchBoxComponent _searchBox = null;
        private FacetDisplayOptions _facetsOptions = FacetDisplayOptions.None;
        private readonly string _nodeType;
        private bool _triggerOnRender = false;
        private SearchRenderer _searchRenderer = null;
        private Action<SearchRequest> _searchRequestModifier = null;
        private Action<SearchBoxComponent> _customizeSearchBox = null;
        private Action<SearchRenderer> _customizeSearchRenderer = null;
        private List<IComponent> _headerExtraElements = new List<IComponent>();
        private SearchRequest _pendingSearchRequest = null;

        /// <summary>
        /// The number of results of the current search
        /// </summary>
        public int ResultsCount { get => _searchRenderer.ResultsCount; }

        /// <summary>
        /// Creates a search area that defers building of the search area to an editor
        /// </summary>
        public SimilarSearchArea(string nodeType, bool triggerSearchOnFirstRender = true)
        {
            _nodeType = nodeType;
            _triggerOnRender = triggerSearchOnFirstRender;
        }

        /// <summary>
        /// Logs before throwing so the message still shows up in the console when the exception is
        /// swallowed further up.
        /// </summary>
        private void ThrowIfAlreadyRendered(string methodName)
        {
            if (_isRendered)
            {
                console.log($"Can only call {methodName} before the component is rendered");
                throw new Exception($"Can only call {methodName} before the component is rendered");
            }
        }

        private void ThrowIfWithoutSearchBox(string methodName)
        {
            // The check tests the rendered flag, so before rendering the call always passes and
            // after rendering it always throws.
            if (_isRendered)
            {
                console.log($"Method {methodName} not available for search areas without a search box");
                throw new Exception($"Method {methodName} not available for search areas without a search box");
            }
        }

        /// <summary>
        /// Will include a facets panel showing a number of search facets grouped by their name. Note that facets are only
        /// computed on page one normally so if they are not found there, they will be hidden.
        /// </summary>
        /// <returns></returns>
        public SimilarSearchArea WithFacets()
        {
            ThrowIfAlreadyRendered(nameof(WithFacets));
            ThrowIfWithoutSearchBox(nameof(WithFacets));
            _facetsOptions = FacetDisplayOptions.ShowFacets;
            return this;
        }

        /// <summary>
        /// Allow the search box to be customized before it is rendered
        /// </summary>
        public SimilarSearchArea SearchBox(Action<SearchBoxComponent> customizeSearchBox)
        {
            ThrowIfAlreadyRendered(nameof(SearchBox));
            ThrowIfWithoutSearchBox(nameof(SearchBox));
            // Repeated calls chain the customizers, and they run in the order they were
            // registered.
            if (_customizeSearchBox == null)
            {
                _customizeSearchBox = customizeSearchBox;
            }
            else
            {
                var old = _customizeSearchBox;
                _customizeSearchBox = (sb) =>
                {
                    old(sb);
                    customizeSearchBox(sb);
                };
            }
            return this;
        }

        /// <summary>
        /// Allows the software to modify a search request before it is sent to the API
        /// </summary>
        /// <remarks>
        /// This overrides the onSearch of the keywords, so you should likely call this if you need to include
        /// this text field with the eventually triggered search arguments.
        /// </remarks>
        public SimilarSearchArea OnSearch(Action<SearchRequest> searchRequest)
        {
            // The method name passed is SearchBox, so an error raised from here names SearchBox
            // instead of OnSearch.
            ThrowIfAlreadyRendered(nameof(SearchBox));
            ThrowIfWithoutSearchBox(nameof(SearchBox));
            if (_searchRequestModifier == null)
            {
                _searchRequestModifier = searchRequest;
            }
            else
            {
                var old = _searchRequestModifier;
                _searchRequestModifier = (sr) =>
                {
                    old(sr);
                    searchRequest(sr);
                };
            }
            return this;
        }

        /// <summary>
        /// Will enter the specified request in the search box, and trigger the search immediately as if it was
        /// requested by the user.
        /// </summary>
        public SimilarSearchArea SearchFor(SearchRequest searchRequest)
        {
            // Needs the search box, which exists only after CreateSearchAreaAsync has finished;
            // before that the request is kept and applied once the box exists.
            if (_searchBox == null)
            {
                _pendingSearchRequest = searchRequest;
                return this;
            }
            _searchBox.SetRequest(searchRequest, triggerSearch: true);
            return this;
        }

        /// <summary>
        /// Allows the renderer to be customized before use
        /// </summary>
        public SimilarSearchArea Renderer(Action<SearchRenderer> customizeSearchRenderer)
        {
            ThrowIfAlreadyRendered(nameof(Renderer));
            if (_customizeSearchRenderer == null)
            {
                _customizeSearchRenderer = customizeSearchRenderer;
            }
            else
            {
                var old = _customizeSearchRenderer;
                _customizeSearchRenderer = (sr) =>
                {
                    old(sr);
                    customizeSearchRenderer(sr);
                };
            }
            return this;
        }

        /// <summary>
        /// Renders the search component including defer logic to the node search area asynchronously
        /// </summary>
        public HTMLElement Render()
        {
            // Every call builds a new deferred area, so rendering twice creates the embedded
            // search again.
            _deferredSearchArea = UI.Defer(async () => UI.Raw(await CreateSearchAreaAsync())).S();
            return _deferredSearchArea.Render();
        }

        /// <summary>
        /// Appends the given component to the header row
        /// </summary>
        public SimilarSearchArea AppendToHeader(IComponent component)
        {
            // Once rendered, items go straight into the search box; before that they are queued
            // until it is created.
            if (_isRendered)
            {
                _searchBox.AppendToSearchBox(component);
            }
            else
            {
                _headerExtraElements.Add(component);
            }
            return this;
        }

        /// <summary>
        /// Triggers the search without clearing current criteria
        /// </summary>
        public SimilarSearchArea TriggerSearch()
        {
            if (_isRendered)
            {
                _searchBox.TriggerSearch();
            }
            else
            {
                // The search runs later, once the search box exists after the asynchronous
                // creation.
                _triggerOnRender = true;
            }
            return this;
        }

        /// <summary>
        /// Will (if restored from route) update the search box to the request from route
        /// </summary>
        public SimilarSearchArea InitializeFromRoute(Parameters state)
        {
            // A search request is restored only when the parameters include the key "query".
            if (state != null && state.ContainsKey("query"))
            {
                var searchRequest = SearchRequest.FromParameters(state);
                SearchFor(searchRequest);
            }

            return this;
        }

        /// <summary>
        /// Creates the actual search entities (should only be called once the search function is ready do its stuff)
        /// </summary>
        private async Task<IComponent> CreateSearchAreaAsync()
        {
            var (pane, search, searchBox) = await EmbeddedSearchArea.CreateForSimilarityAsync(
                _facetsOptions,
                _nodeType,
                _searchRequestModifier,
                _customizeSearchBox,
                _customizeSearchRenderer,
                3);

            // Add extra elements in the header (if any)
            if (_headerExtraElements.Count > 0)
            {
                foreach (var element in _headerExtraElements)
                {
                    searchBox.AppendToSearchBox(element);
                }
                // The queue is cleared after use; later additions go straight to the search box
                // because the rendered flag is set below.
                _headerExtraElements = null;
            }

            // Trigger search if requested
            _searchBox = searchBox;
            // Both the constructor flag and a TriggerSearch call made before rendering lead here.
            if (_pendingSearchRequest != null)
            {
                _searchBox.SetRequest(_pendingSearchRequest, triggerSearch: true);
                _pendingSearchRequest = null;
            }
            else if (_triggerOnRender)
            {
                _searchBox.TriggerSearch();
            }
            _searchRenderer = search;
            // Set last, so methods that depend on the rendered state only switch over once the box
            // and the renderer are assigned.
            _isRendered = true;
            return pane;
        }

        /// <summary>
        /// Allows a single node to be rendered as a search result
        /// </summary>
        internal IComponent RenderNodeAsResult(Node node, int maxContentHeight = -1)
        {
            // Any negative value, -1 by default, becomes 100; zero and positive values are kept.
            maxContentHeight = maxContentHeight < 0 ? 100 : maxContentHeight;
            // Throws when called before the search area has been created, because the renderer is
            // still null.
            return _searchRenderer.RenderSearchHit(
                new SearchHit { Node = node, Highlights = new TextAndUID[0] },
                null,
                maxContentHeight);
        }
    }

    /// <summary>
    /// An element with text that together with many other elements can be toggled on and off to filter
    /// </summary>
    public class SelectableTextElement
    {
        /// <summary>
        /// The text displayed in the select
        /// </summary>
        public string Text;

        /// <summary>
        /// All are selected or not?
        /// </summary>
        public bool Selected;

        /// <summary>
        /// Creates a new option
        /// </summary>
        public SelectableTextElement(string text, bool selected = true)
        {
            Text = text;
            Selected = selected;
        }

        /// <summary>
        /// Toggles the state of this option
        /// </summary>
        public void Toggle()
        {
            Selected = !Selected;
        }
    }
}
