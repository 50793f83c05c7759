using Mosaik.Helpers;
using Mosaik.Schema;
using System;
using System.Collections.Generic;
using Tesserae;
using static H5.Core.dom;
using static Tesserae.UI;

namespace Mosaik.Components
{
    /// <summary>
    /// A combination of a <see cref="SearchArea"/> and a node preview. Clicking on cards of nodes in the
    /// search area will open a preview of that node in the split area.
    /// </summary>
    public class SearchAreaWithPreview : IComponent
    {
        private readonly SearchArea _searchArea;
        private readonly SimilarSearchArea _similarSearchArea;
        private SplitView _splitView;
        private UID.UID128 _openPreviewFor = default;
        private SearchRequest _lastSearchRequest = null;
        private Func<SearchHit, RenderedSearchResult, ReplacedResult> _searchHitCustomizer = null;
        private bool _searchHitCustomizerKeepOnTab = false;
        private Action<SplitView> _configureSplitView = null;
        private Func<H5.Core.es5.RegExp> _latestHighlighter = null;

        /// <summary>
        /// The latest search request that was issued (or default if not)
        /// </summary>
        public SearchRequest LastSearchRequest
        {
            // A new empty request is built on each read when no search has run, so callers never
            // see null and never share the instance.
            get => _lastSearchRequest ?? new SearchRequest("");
        }

        /// <summary>
        /// Guards Render so the split view and the renderer hooks are wired once; later renders
        /// reuse the same split view.
        /// </summary>
        private bool _alreadyRendered = false;
        /// <summary>
        /// Keyed by node UID, so a card rendered again for the same node replaces the earlier entry
        /// instead of adding a second one.
        /// </summary>
        private readonly Dictionary<UID.UID128, IComponent> _cards = new Dictionary<UID.UID128, IComponent>();

        /// <summary>
        /// Creates a new SearchArea with the given capabilities.
        /// </summary>
        public SearchAreaWithPreview(SearchArea searchArea)
        {
            _searchArea = searchArea;
        }

        /// <summary>
        /// Creates a new SimilarSearchArea with the given capabilities.
        /// </summary>
        public SearchAreaWithPreview(SimilarSearchArea similarSearchArea)
        {
            _similarSearchArea = similarSearchArea;
        }

        /// <summary>
        /// Will trigger the search immediately. This can only be called after the component has been rendered (will
        /// otherwise register a trigger to be called after rendering).
        /// </summary>
        public SearchAreaWithPreview TriggerSearch()
        {
            // Exactly one of the two areas is set, depending on which constructor was used.
            if (_searchArea != null)
            {
                _searchArea.TriggerSearch();
            }
            else
            {
                _similarSearchArea.TriggerSearch();
            }

            return this;
        }

        /// <summary>
        /// Opens the node preview for the node with the given UID after it is found in the results.
        /// </summary>
        public SearchAreaWithPreview Open(UID.UID128 uid)
        {
            // Remembered even when the card is not yet rendered, so CaptureRenderedHit can open
            // the preview once the hit arrives.
            _openPreviewFor = uid;
            if (_cards.ContainsKey(uid)) {
                // The card already exists, so the node is fetched by UID and opened now rather
                // than waiting for another render.
                Select(uid);
            }
            return this;
        }

        /// <summary>
        /// Renders the component in its current state.
        /// </summary>
        public HTMLElement Render()
        {
            if (!_alreadyRendered)
            {
                // The split view has to exist before the renderer hooks are registered, because
                // those hooks call Select, which writes into it.
                _splitView = UI.SplitView().SplitInMiddle().S();
                // Runs only on the first render, so ConfigureSplit has no effect when it is called
                // after that.
                _configureSplitView?.Invoke(_splitView);

                if (_searchArea != null)
                {
                    _searchArea
                        .Renderer(sr =>
                        {
                            // Stored as a closure so the preview reads whichever highlighter the
                            // renderer holds at click time, not the one from setup.
                            _latestHighlighter = () => sr.CurrentHighlighter;
                            sr
                                .WithCardCustomizer(ConfigureNodePreviewOnCard)
                                .WithCustomizedRenderer(CaptureRenderedHit, _searchHitCustomizerKeepOnTab);
                        })
                        .SearchBox(sb => sb.DisableSavingSearch())
                        .OnSearch(sr => _lastSearchRequest = sr.Clone());

                    _splitView.Left(_searchArea);
                }
                else
                {
                    _similarSearchArea
                        .Renderer(sr =>
                        {
                            _latestHighlighter = () => sr.CurrentHighlighter;
                            sr.
                                WithCardCustomizer(ConfigureNodePreviewOnCard)
                                .WithCustomizedRenderer(CaptureRenderedHit, _searchHitCustomizerKeepOnTab);
                        })
                        .SearchBox(sb => sb.DisableSavingSearch())
                        .OnSearch(sr => _lastSearchRequest = sr.Clone());

                    _splitView.Left(_similarSearchArea);
                }

                _alreadyRendered = true;
            }

            // The null-conditional has no effect here: the first call always assigns the split
            // view before this line.
            return _splitView?.Render();
        }

        /// <summary>
        /// Sets an extra function that will be called per hit to customize the rendered hit. This can be used
        /// to hook into the rendered cards on the left side to perform additional actions. Do not use this to
        /// replace the rendered cards, they must be returned as a substitute from this method if you need to 
        /// replace them.
        /// </summary>
        /// <param name="keepOnTab">Will not discard the customized hit when the tab is changed</param>
        public SearchAreaWithPreview WithCustomizedRenderer(Func<SearchHit, RenderedSearchResult, ReplacedResult> renderer, bool keepOnTab = false)
        {
            _searchHitCustomizer = renderer;
            _searchHitCustomizerKeepOnTab = keepOnTab;
            return this;
        }

        /// <summary>
        /// Allows split view to be customized via the action
        /// </summary>
        public SearchAreaWithPreview ConfigureSplit(Action<SplitView> action)
        {
            _configureSplitView = action;
            return this;
        }

        /// <summary>
        /// Captures the rendered hits and keeps track 
        /// </summary>
        private ReplacedResult CaptureRenderedHit(SearchHit hit, RenderedSearchResult renderedHit)
        {
            // Every rendered hit is recorded, so later selections can update the border of each
            // card.
            _cards[hit.Node.UID] = renderedHit;
            // A pending Open request is resolved as soon as the matching hit is rendered.
            if (_openPreviewFor == hit.Node.UID) Select(hit.Node);
            
            if (_searchHitCustomizer != null)
            {
                // The customizer decides the final result; without one the rendered card is
                // returned unchanged.
                return _searchHitCustomizer(hit, renderedHit);
            }
            else
                return new ReplacedResult(renderedHit);
        }

        /// <summary>
        /// Configures a click action (on the header element) to open preview for the relevant node
        /// </summary>
        private void ConfigureNodePreviewOnCard(Node node, CardContent card)
        {
            // Only the header takes the click, so controls inside the card body do not open the
            // preview.
            card.Header.OnClick = () => Select(node);
        }

        private void Select(UID.UID128 uid)
        {
            // The node is loaded from the API because only its UID is known; the preview opens
            // when the load completes.
            API.Nodes.GetAsync(uid)
                .ContinueWith(t => Select(t.Result))
                .FireAndForget();
        }

        /// <summary>
        /// Opens the preview for the node with the specified UID in a SplitView on the right
        /// </summary>
        private void Select(Node node)
        {
            _splitView.Right(UI.Defer(async () =>
            {
                Parameters parameters = null;
                if (_latestHighlighter != null)
                {
                    var regex = _latestHighlighter();
                    if (regex != null)
                    {
                        // Only the regex source is passed on, not its flags, so the preview
                        // rebuilds the highlighter from the pattern text.
                        parameters = new Parameters(new Dictionary<string, string>() { ["highlighter"] = regex.source });
                    }
                    regex = null;
                }

                var modal = await NodePreview.CreatePreviewModalForAsync(node, preloaded: parameters);
                if (modal != null)
                {
                    // A modal is shown embedded in the right pane rather than as an overlay.
                    return modal.ShowEmbedded();
                }
                else
                    return UI.TextBlock($"Preview for node type {node.Type} returned null, and is not compatible with embedding");
            }));

            // Update selection highlights
            foreach (var kvp in _cards)
            {
                // Render is called on the stored component to reach its element for styling.
                var card = kvp.Value.Render();

                if (kvp.Key == node.UID)
                {
                    // This is a card we selected
                    card.style.borderLeft = "3px solid var(--tss-primary-background-color)";

                    // The options object may not be supported by every browser, so on an exception
                    // the plain call is used instead.
                    try
                    {
                        card.scrollIntoView(new ScrollIntoViewOptions
                        {
                            behavior = ScrollBehavior.smooth,
                            block = ScrollLogicalPosition.nearest
                        });
                    }
                    catch
                    {
                        card.scrollIntoView();
                    }
                }
                else
                {
                    // A transparent border of the same width keeps unselected cards the same size,
                    // so the selection does not shift the layout.
                    card.style.borderLeft = "3px solid transparent";
                }
            }
        }
    }
}
