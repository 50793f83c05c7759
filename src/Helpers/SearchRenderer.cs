/*
 * Fetches a SearchRequest page by page and turns each hit into a clickable row with an icon,
 * title, subtitle and a clipped, highlighted body, plus did-you-mean hints, entity notes and
 * no-results panels. The With* methods only set fields that BeginSearch reads when it builds a new
 * SearchResultsComponent fed by GetSearchResults, so they must run first. Every rendered hit joins
 * _allSearchHitsRenderedSoFar, the list that keyboard moves, hovering and removal update to keep
 * one hit active. The static GlobalRenderedHits map lets MaybeRedraw redraw a node's hit in place,
 * and one shared timer and cancellation source let only the newest first-page load run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using H5;
using H5.Core;
using Mosaik.Components;
using Mosaik.Components.Nodes;
using Mosaik.FrontEnd;
using Mosaik.FrontEnd.Components;
using Mosaik.FrontEnd.Desktop;
using Mosaik.Helpers.JS;
using Mosaik.Schema;
using Mosaik.Views;
using Tesserae;
using TNT;
using UID;
using static H5.Core.dom;
using static Mosaik.Helpers.Facets;
using static Mosaik.Schema.ImageRenderHelpers;

namespace Mosaik.Helpers
{
    using RegExp = H5.Core.es5.RegExp;
    using Date = H5.Core.es5.Date;
    using UI = Tesserae.UI;

    /// <summary>
    /// The constructor is private, so instances come only from New. Every configuration method
    /// returns the same instance, so calls can be chained before BeginSearch.
    /// </summary>
    public sealed class SearchRenderer
    {
        /// <summary>
        /// Shared by every renderer and keyed by node UID. RenderSearchHit and RedrawSearchResult
        /// overwrite the entry, so the newest render of a node wins. Entries hold weak references
        /// so the map does not keep rendered hits alive, and TrimGlobalMap drops entries whose
        /// target has been collected each time a search begins.
        /// </summary>
        internal readonly static Dictionary<UID128, WeakRef<RenderedSearchResult>> GlobalRenderedHits = new();
        /// <summary>
        /// Replaced by a new component on every BeginSearch and null before the first one. The
        /// debounced callbacks compare their captured copy against this field to drop work meant
        /// for a component that has since been replaced. TryLoadNextPage and RefreshSelection
        /// dereference it, so BeginSearch must run before them.
        /// </summary>
        internal SearchResultsComponent _searchResultsRenderer;
        /// <summary>
        /// Set only by RenderFacets. Every use of _facetsRenderer in this class is guarded by this
        /// flag, because the facets renderer does not exist until RenderFacets runs.
        /// </summary>
        private bool _hasFacets = false;
        private FacetsRenderer _facetsRenderer;
        /// <summary>
        /// Created in BeginSearch, then cleared and collapsed when page 1 is fetched.
        /// GetSearchResults adds upgrade prompts, alternative-spelling rows and recognised-entity
        /// rows to it, and shows it whenever something is added.
        /// </summary>
        private Stack _didYouMeanContainer;
        /// <summary>
        /// A full replacement for the default row. WithRenderer and WithCustomizedRenderer each
        /// null the other's field, so at most one of this and _searchHitCustomizer is set.
        /// </summary>
        private Func<SearchHit, List<RenderedSearchResult>, RegExp, IComponent> _searchHitRenderer;
        /// <summary>
        /// Runs after the default row is built and may return different content to put inside it.
        /// If it returns the row itself, the default content stays.
        /// </summary>
        private Func<SearchHit, RenderedSearchResult, ReplacedResult> _searchHitCustomizer;
        private bool _searchHitCustomizerKeepOnTab;
        private bool _searchHitCustomizerKeepPadding;
        /// <summary>
        /// When true, RedrawSearchResult returns at once, so a customized row keeps what it showed
        /// at its first render even when its node changes.
        /// </summary>
        private bool _searchHitCustomizeOnlyOnRender;
        /// <summary>
        /// The query cache id the server returned (QueryCache). It is sent back with later pages
        /// and the facets request, cleared when page 1 is fetched, and its presence makes
        /// OpenAllPages true when AutoOpenIfCached is set.
        /// </summary>
        private UID128 _cachedQueryUID;
        /// <summary>
        /// Incremented on every page fetch. GetSearchResults saves the value before awaiting the
        /// server and compares it afterwards to detect a newer fetch.
        /// </summary>
        private int _lastRetrievedSearch;
        /// <summary>
        /// Its value is swapped between the empty-search panel and the search area.
        /// ResultsContainer is built on it once, so callers mount one component and it follows each
        /// swap.
        /// </summary>
        private SettableObservable<IComponent> _resultsContainer;
        /// <summary>
        /// Built from the server's Highlight string with the flags "gmi" and reset to null when the
        /// server sends none. The highlight helpers return without changes for a null pattern.
        /// </summary>
        private RegExp _highlightPattern = null;

        /// <summary>
        /// The only way to create a renderer, since the constructor is private.
        /// </summary>
        public static SearchRenderer New()
        {
            return new SearchRenderer();
        }

        /// <summary>
        /// Asks whether the component currently held by the container, not the wrapper, is in the
        /// page.
        /// </summary>
        public bool IsMounted() => UI.IsMounted(_resultsContainer.Value);

        /// <summary>
        /// Zero before the first BeginSearch, when no results component exists yet.
        /// </summary>
        public int ResultsCount => _searchResultsRenderer?.Count ?? 0;

        /// <summary>
        /// Timer handle shared by RefreshSearch and BeginSearch. Each clears the pending timer
        /// before setting its own, so of several quick calls only the last one renders a first
        /// page.
        /// </summary>
        private double _debounceRenderFirstPage = 0;

        public const string HighlighterKey = "highlighter";

        /// <summary>
        /// Raised for every renderer after each page fetch with the request, page number, hit count
        /// and stats; the sender is always null. It fires before the stale-fetch check in
        /// GetSearchResults, so a discarded fetch is still reported.
        /// </summary>
        public static event EventHandler<(SearchRequest, int, int, SearchStats)> OnAnySearch;

        /// <summary>
        /// Per-instance counterpart of OnAnySearch, filled by WithOnSearch and raised right after
        /// it with the same values.
        /// </summary>
        private event EventHandler<(SearchRequest, int, int, SearchStats)> _onThisSearch;

        /// <summary>
        /// Static, raised through RaiseOnFacets when facets for a first page have loaded, carrying
        /// the request, the hit count and the facet stats.
        /// </summary>
        internal static event EventHandler<(SearchRequest, int, SearchStats)> onFacets;

        internal RegExp CurrentHighlighter => _highlightPattern;

        /// <summary>
        /// True until WithoutRanking is called; there is no way back to true on the same instance.
        /// </summary>
        internal bool HasRanking { get; private set; } = true;
        /// <summary>
        /// Whether the last hit of the previous page was a grid tile. ReorderIfNeeded reads it on
        /// pages after the first so the grid or list run continues across the page boundary.
        /// </summary>
        private bool _lastWasGrid = false;

        internal bool HasSortQueryRanking { get; private set; } = false;
        /// <summary>
        /// Reset by WithRequest and set from each server response. Every hit rendered afterwards
        /// passes it to RenderOneSearchHit, which stores it on the card header.
        /// </summary>
        internal UID128 LastSearchQueryUID { get; private set; } = null;

        /// <summary>
        /// Removes a hit and hands activation to a neighbour: the hit that slid into the removed
        /// index, or the one before when the last hit was removed. Example: with hits [A, B, C],
        /// removing C (index 2) leaves a count of 2, so B at index 1 becomes active. Nothing
        /// changes if the hit is not in the list, and nothing is activated when the list becomes
        /// empty.
        /// </summary>
        internal void RemoveFromRenderedList(RenderedSearchResult renderedHit, bool previewWasOpen)
        {
            var index = this._allSearchHitsRenderedSoFar.IndexOf(renderedHit);
            if (index >= 0)
            {
                // Captured before removal so the next hit can be activated the same way. If the
                // removed hit was not active, the next one is activated as if by keyboard, so some
                // hit is always active afterwards.
                var old = renderedHit.IsActive;
                this._allSearchHitsRenderedSoFar.RemoveAt(index);
                if (this._allSearchHitsRenderedSoFar.Count > 0)
                {
                    RenderedSearchResult next;
                    if (index < this._allSearchHitsRenderedSoFar.Count)
                    {   // Not last item, get item after removed
                        next = this._allSearchHitsRenderedSoFar[index];
                    }
                    else
                    {   // Last item is removed, get item before
                        next = this._allSearchHitsRenderedSoFar[index - 1];
                    }
                    next.Activate(old == ActivatedBy.NotActive ? ActivatedBy.Keyboard : old);

                    // When the preview was open and the new hit is an email, opening it keeps a
                    // preview on screen instead of leaving it closed after the deletion.
                    if (previewWasOpen && Header.IsEmail(next.SearchHit.Node))
                    {
                        next.OnEnter?.Invoke();
                    }
                }
            }
        }

        /// <summary>
        /// Returns the live request object, not a copy. After page 1, GetSearchResults replaces it
        /// with the request the server sent back, so a caller holding an earlier reference may see
        /// a different object here later.
        /// </summary>
        internal SearchRequest GetCurrentRequestIfAny()
        {
            return _request;
        }

        /// <summary>
        /// Passed to RenderOneSearchHit, where it stops the on-disk path subtitle from being shown
        /// for folders and for files whose source is "Computer".
        /// </summary>
        internal bool IsFolderRenderer { get; set; }

        /// <summary>When the server keeps the results of the query (it answered with a query cache id), all pages are opened one after the other without scrolling.</summary>
        internal bool AutoOpenIfCached { get; set; }

        /// <summary>
        /// Handlers accumulate with +=. They receive the raw server answer for page 1, before the
        /// cancellation check in GetSearchResults, so they also run for a fetch that was cancelled
        /// while it awaited the server.
        /// </summary>
        public SearchRenderer OnFirstPage(Action<SearchResult> firstPageLoaded)
        {

            _firstPageLoaded += firstPageLoaded;
            return this;
        }

        /// <summary>
        /// Renders the first page if the component has not drawn one yet, otherwise the next one.
        /// Requires a prior BeginSearch.
        /// </summary>
        public Task<bool> TryLoadNextPage()
        {
            return _searchResultsRenderer.AlreadyRenderedFirstPage ? _searchResultsRenderer.RenderNextPageAsync() : _searchResultsRenderer.RenderFirstPageAsync();
        }

        /// <summary>The same picture and message whether or not something was typed.</summary>
        public static IComponent CreateNoResults(SearchRequest sr, string noResultsIconURL, string message)
            => CreateNoResults(sr, noResultsIconURL, message, noResultsIconURL, message);

        /// <summary>
        /// Each null or empty argument falls back to a default picture or text. Only the query text
        /// picks the panel: a null request, null query or blank text gives the empty-search panel;
        /// anything else gives the no-results panel with a hint and a docs link. Filters and target
        /// UIDs do not change the choice here.
        /// </summary>
        public static IComponent CreateNoResults(SearchRequest sr, string emptySearchImage = null,
                                     string emptyMessage = "", string noResultsImage = null, string noResultsMessage = null)
        {
            if (String.IsNullOrEmpty(emptySearchImage)) emptySearchImage = "./assets/img/icons/no-results.svg";
            if (String.IsNullOrEmpty(noResultsImage)) noResultsImage = "./assets/img/icons/no-results.svg";
            if (String.IsNullOrEmpty(emptyMessage)) emptyMessage = T.t("Type to start a search");
            if (String.IsNullOrEmpty(noResultsMessage)) noResultsMessage = T.t("Nothing to see here...");


            var isEmpty = sr is null || sr.Query is null || string.IsNullOrWhiteSpace(sr.Query.Value);
            var panel = UI.VStack()
                          .WS()
                          .PT(16)
                          .PB(16)
                          .AlignItemsCenter();
            if (isEmpty)
            {   // No value
                panel.Add(
                        UI.Image(emptySearchImage)
                          .MaxWidth(150.px())
                          .Width(50.percent())
                          .Class("search-no-results-illustration")

                    );
                panel.Add(
                      UI.TextBlock(emptyMessage)
                        .Medium().SemiBold().PT(8));
            }
            else
            {   // There is text in the search box (or there are filters)

                panel.Add(UI.Image(noResultsImage)
                          .MaxWidth(150.px())
                          .Width(50.percent())
                          .Class("search-no-results-illustration")
                    );
                panel.Add(
                    UI.TextBlock(noResultsMessage)
                        .Medium().SemiBold().PT(8));
                panel.Add(
                      UI.TextBlock(T.t("Try searching something else or remove any filters"))
                        .PT(16)
                    );
                panel.Add(LearnToSearchLink());
            }

            return panel;
        }

        /// <summary>
        /// Assigned once in the constructor as a deferred view of _resultsContainer, so this
        /// reference stays valid while BeginSearch swaps the content inside it.
        /// </summary>
        public IComponent ResultsContainer { get; }

        /// <summary>
        /// Registers this renderer as the active one with CommandManager. If the command manager's
        /// active hit is not among this renderer's hits, the first hit is activated with the given
        /// source and every other hit is marked not active. With no hits, only the registration
        /// happens.
        /// </summary>
        public void Activate(ActivatedBy activatedBy)
        {
            CommandManager.SetActiveRenderer(this);

            if (_allSearchHitsRenderedSoFar.Any() && !CommandManager.IsActiveHitIn(_allSearchHitsRenderedSoFar))
            {
                for (int i = 0; i < _allSearchHitsRenderedSoFar.Count; i++)
                {
                    _allSearchHitsRenderedSoFar[i].IsActive = i == 0 ? activatedBy : ActivatedBy.NotActive;
                    if (i == 0)
                    {
                        _allSearchHitsRenderedSoFar[i].Activate(activatedBy);
                    }
                }
            }
        }

        /// <summary>
        /// Returns true when the move was handled here, false to let the caller handle the key
        /// elsewhere. The starting point is the active hit, or, when isModal is set, the hit whose
        /// node is open in the preview. Every case moves activation by clearing IsActive on the old
        /// hit and calling Activate on the new one, so exactly one hit stays active.
        /// </summary>
        public bool TryHandleMove(MoveDirection direction, bool isModal)
        {
            // isModal: the active hit is the one shown in an open preview modal.
            var hasModalOpen = isModal;
            // For the Full, Top and Left positions a missing active hit counts as index 0, so
            // moves start from the first hit. For other positions the switch is skipped and the
            // method returns false.
            var _caUsesRelativeIndex = _searchAreaPosition == SearchAreaPosition.Full || _searchAreaPosition == SearchAreaPosition.Top || _searchAreaPosition == SearchAreaPosition.Left;
            if (_allSearchHitsRenderedSoFar.Any())
            {
                var activeIndex = _allSearchHitsRenderedSoFar.FindIndex(r => r.IsActive != ActivatedBy.NotActive);
                // With a preview open, the keys move from the hit it shows (one opened by a click is not the active hit).
                if (hasModalOpen && NodePreview.TryGetCurrent(out var openUID) && _allSearchHitsRenderedSoFar.FindIndex(r => r.SearchHit.Node.UID == openUID) is var openIndex && openIndex >= 0)
                    activeIndex = openIndex;
                // Captured before activeIndex is defaulted to 0, so First, Up and Down can tell
                // "first hit is active" from "nothing is active yet" and activate the first hit in
                // the second case.
                bool noActiveHits = activeIndex == -1;
                if (_caUsesRelativeIndex && activeIndex == -1)
                {
                    activeIndex = 0;
                }

                if (activeIndex >= 0)
                {
                    switch (direction)
                    {
                        // From a later hit, jumps to the first. From index 0 it only acts when
                        // nothing was active; if the first hit was already active it returns
                        // false.
                        case MoveDirection.First:
                            if (activeIndex > 0)
                            {
                                _allSearchHitsRenderedSoFar[activeIndex].IsActive = ActivatedBy.NotActive;
                                _allSearchHitsRenderedSoFar[0].Activate(ActivatedBy.Keyboard);
                                return true;
                            }
                            else
                            {
                                if (noActiveHits)
                                {
                                    _allSearchHitsRenderedSoFar[0].Activate(ActivatedBy.Keyboard);
                                    return true;
                                }
                            }
                            break;
                        // Jumps to the last hit rendered so far, not to the last result the server
                        // has; unloaded pages are not fetched.
                        case MoveDirection.LastSoFar:
                            if (activeIndex < _allSearchHitsRenderedSoFar.Count - 1)
                            {
                                _allSearchHitsRenderedSoFar[activeIndex].IsActive = ActivatedBy.NotActive;
                                _allSearchHitsRenderedSoFar[^1].Activate(ActivatedBy.Keyboard);
                                return true;
                            }
                            break;
                        // Walks back from the hit above the active one, in steps of one row when
                        // results wrap, and picks the first hit whose top edge is above the
                        // viewport (top below 0). If none is, the first hit is chosen. Example:
                        // active index 10 in a wrapped grid of 3 columns checks indexes 9, 6, 3
                        // and 0.
                        case MoveDirection.PreviousPage:
                            if (activeIndex > 0)
                            {
                                // Handle wrapped layout 
                                var jump = 1;
                                if (_wrapResults)
                                {
                                    jump = GetPageSize(isGoingUp: true);
                                }

                                var newActive = _allSearchHitsRenderedSoFar[0];
                                for (var j = activeIndex - 1; j >= 0; j -= jump)
                                {
                                    var next = _allSearchHitsRenderedSoFar[j];
                                    var position = next.Render().getBoundingClientRect().As<DOMRect>();
                                    if (position.top < 0)
                                    {
                                        newActive = next;
                                        break;
                                    }
                                }

                                _allSearchHitsRenderedSoFar[activeIndex].IsActive = ActivatedBy.NotActive;
                                newActive.Activate(ActivatedBy.Keyboard);
                            }
                            break;
                        // Mirror of PreviousPage: walks forward and picks the first hit whose
                        // bottom edge is below the window (bottom greater than innerHeight),
                        // falling back to the last rendered hit.
                        case MoveDirection.NextPage:
                            if (activeIndex < _allSearchHitsRenderedSoFar.Count - 1)
                            {
                                // Handle wrapped layout 
                                var jump = 1;
                                if (_wrapResults)
                                {
                                    jump = GetPageSize(isGoingUp: false);
                                }

                                var newActive = _allSearchHitsRenderedSoFar[^1];
                                for (var i = activeIndex + 1; i < _allSearchHitsRenderedSoFar.Count; i += jump)
                                {
                                    var next = _allSearchHitsRenderedSoFar[i];
                                    var position = next.Render().getBoundingClientRect().As<DOMRect>();
                                    if (position.bottom > window.innerHeight)
                                    {
                                        newActive = next;
                                        break;
                                    }
                                }
                                _allSearchHitsRenderedSoFar[activeIndex].IsActive = ActivatedBy.NotActive;
                                newActive.Activate(ActivatedBy.Keyboard);
                                return true;
                            }
                            break;
                        // Left and Right only act when GetPageSize reports more than one column.
                        // In a single-column list they return false, so the keys stay free for the
                        // caller.
                        case MoveDirection.Left:

                            var obj = GetPageSize(isGoingUp: true);

                            if (obj > 1)
                            {
                                if (activeIndex > 0)
                                {
                                    _allSearchHitsRenderedSoFar[activeIndex].IsActive = ActivatedBy.NotActive;
                                    _allSearchHitsRenderedSoFar[activeIndex - 1].Activate(ActivatedBy.Keyboard);
                                    return true;
                                }
                            }
                            break;
                        case MoveDirection.Right:
                            var jumpPage = GetPageSize(isGoingUp: false);

                            if (jumpPage > 1)
                            {
                                if (activeIndex < _allSearchHitsRenderedSoFar.Count - 1)
                                {
                                    _allSearchHitsRenderedSoFar[activeIndex].IsActive = ActivatedBy.NotActive;
                                    _allSearchHitsRenderedSoFar[activeIndex + 1].Activate(ActivatedBy.Keyboard);
                                    return true;
                                }
                            }

                            break;
                        // With no active hit, activates the first one. Otherwise moves up by one
                        // row: GetPageSize gives the row width, so with 3 columns index 7 goes to
                        // 4. If that would go above index 0, nothing moves and the method returns
                        // false.
                        case MoveDirection.Up:
                            if (noActiveHits) // Was in CA, no active hits but we are back, activate first
                            {
                                _allSearchHitsRenderedSoFar[0].Activate(ActivatedBy.Keyboard);
                                return true;
                            }
                            else
                            {
                                var jump = GetPageSize(isGoingUp: true);
                                if (activeIndex - jump >= 0)
                                {
                                    _allSearchHitsRenderedSoFar[activeIndex].IsActive = ActivatedBy.NotActive;
                                    _allSearchHitsRenderedSoFar[Math.Max(0, activeIndex - jump)].Activate(ActivatedBy.Keyboard);
                                    if (hasModalOpen && Header.IsEmail(_allSearchHitsRenderedSoFar[activeIndex - 1].SearchHit.Node))
                                    {
                                        NodePreview.CloseBeforeNext(_allSearchHitsRenderedSoFar[activeIndex].SearchHit.Node.UID);
                                        _allSearchHitsRenderedSoFar[activeIndex - 1].OnEnter?.Invoke();
                                    }

                                    if (_allSearchHitsRenderedSoFar.Count == activeIndex + 1) TryLoadNextPage().FireAndForget(); // If we're on the last element in the renderer, try to load more

                                    return true;
                                }
                            }
                            break;
                        // Moves down by one row, e.g. from 4 to 7 with 3 columns. If the jump
                        // would pass the last rendered hit, nothing moves, but the method still
                        // returns true while some hit is active, so the key is consumed. Example:
                        // 10 hits, 3 columns, active 8: 8 + 3 = 11 is not below 10, so no move and
                        // true.
                        case MoveDirection.Down:
                            if (noActiveHits) // Was in CA, no active hits but we are back, activate first
                            {
                                _allSearchHitsRenderedSoFar[0].Activate(ActivatedBy.Keyboard);
                                return true;
                            }
                            else
                            {
                                var jump = GetPageSize(isGoingUp: false);
                                if (activeIndex + jump < _allSearchHitsRenderedSoFar.Count)
                                {
                                    _allSearchHitsRenderedSoFar[activeIndex].IsActive = ActivatedBy.NotActive;
                                    _allSearchHitsRenderedSoFar[
                                        Math.Min(_allSearchHitsRenderedSoFar.Count - 1, activeIndex + jump)]
                                        .Activate(ActivatedBy.Keyboard);
                                    if (hasModalOpen && Header.IsEmail(_allSearchHitsRenderedSoFar[activeIndex + 1].SearchHit.Node))
                                    {
                                        NodePreview.CloseBeforeNext(_allSearchHitsRenderedSoFar[activeIndex].SearchHit.Node.UID);
                                        _allSearchHitsRenderedSoFar[activeIndex + 1].OnEnter?.Invoke();
                                    }

                                    if (_allSearchHitsRenderedSoFar.Count == activeIndex + 1)
                                        TryLoadNextPage().FireAndForget(); // If we're on the last element in the renderer, try to load more
                                    return true;
                                }
                                if (_allSearchHitsRenderedSoFar.Count > 0 && _allSearchHitsRenderedSoFar.Any(v => v.IsActive != ActivatedBy.NotActive))
                                {
                                    return true;
                                }
                            }
                            break;
                        // Previous and Next always move by exactly one hit, whatever the layout.
                        // With a preview open and an email as the new hit, the current preview is
                        // closed and the new hit is opened, so the preview follows the selection.
                        case MoveDirection.Previous:
                            if (activeIndex > 0)
                            {
                                _allSearchHitsRenderedSoFar[activeIndex].IsActive = ActivatedBy.NotActive;
                                _allSearchHitsRenderedSoFar[activeIndex - 1].Activate(ActivatedBy.Keyboard);
                                if (hasModalOpen && Header.IsEmail(_allSearchHitsRenderedSoFar[activeIndex - 1].SearchHit.Node))
                                {
                                    NodePreview.CloseBeforeNext(_allSearchHitsRenderedSoFar[activeIndex].SearchHit.Node.UID);
                                    _allSearchHitsRenderedSoFar[activeIndex - 1].OnEnter?.Invoke();
                                }
                                if (_allSearchHitsRenderedSoFar.Count == activeIndex + 1) TryLoadNextPage().FireAndForget(); // If we're on the last element in the renderer, try to load more
                                return true;
                            }
                            break;
                        case MoveDirection.Next:
                            if (activeIndex < _allSearchHitsRenderedSoFar.Count - 1)
                            {
                                _allSearchHitsRenderedSoFar[activeIndex].IsActive = ActivatedBy.NotActive;
                                _allSearchHitsRenderedSoFar[activeIndex + 1].Activate(ActivatedBy.Keyboard);
                                if (hasModalOpen && Header.IsEmail(_allSearchHitsRenderedSoFar[activeIndex + 1].SearchHit.Node))
                                {
                                    NodePreview.CloseBeforeNext(_allSearchHitsRenderedSoFar[activeIndex].SearchHit.Node.UID);
                                    _allSearchHitsRenderedSoFar[activeIndex + 1].OnEnter?.Invoke();
                                }
                                if (_allSearchHitsRenderedSoFar.Count == activeIndex + 1) TryLoadNextPage().FireAndForget(); // If we're on the last element in the renderer, try to load more
                                return true;
                            }

                            break;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Estimates how many hits sit in one row of a wrapped layout, from the results width
        /// divided by 99% of the active hit's width. Example: width 1000 and active width 240 gives
        /// 1000 / 237.6 = 4.2, so 4 columns. It then scans up to one row of neighbours; if a
        /// neighbour is wide enough to fit fewer per row, it returns the distance to that neighbour
        /// so the jump stops there. It returns 1 with no active hit or at the edge in the moving
        /// direction.
        /// </summary>
        private int GetPageSize(bool isGoingUp)
        {
            var index = _allSearchHitsRenderedSoFar.FindIndex(h => h.IsActive != ActivatedBy.NotActive);

            // Return 1 (ie single cell jumps) if we can jump
            if (index < 0) return 1;
            if (index == 0 && isGoingUp) return 1; // We're up as much as we can, scroll next
            if (index == _allSearchHitsRenderedSoFar.Count - 1 && !isGoingUp) return 1;

            // Reads the SearchResultsComponent, so BeginSearch must have run.
            var parentWidth = _searchResultsRenderer.Width;
            var cur = _allSearchHitsRenderedSoFar[index].Render().getBoundingClientRect().As<DOMRect>().width;
            cur = 0.99f * cur; // We subtract a small % of the width to avoid any rounding errors wheren't you need to skip one more than intendeed
            int numColumns = (int)Math.Floor(parentWidth / cur);

            if (isGoingUp)
            {
                // Scans up to numColumns - 1 hits above the active one and stops before reaching
                // index 0. Example: from index 6 with 4 columns it checks 5 and 4; if hit 5 is a
                // full-width row (1000 / 990 gives 1 column), it returns 1.
                for (int i = index - 1; i > index - numColumns; i--)
                {
                    if (i <= 0) break;
                    var elementWidth = _allSearchHitsRenderedSoFar[i].Render().getBoundingClientRect().As<DOMRect>().width;
                    elementWidth = 0.99f * elementWidth; // We subtract a small % of the width to avoid any rounding errors wheren't you need to skip one more than intendeed
                    var newItems = (int)Math.Floor(parentWidth / elementWidth);
                    if (newItems < numColumns) return index - i;
                }
            }
            else
            {
                // Scans the hits after the active one and stops before the last rendered hit.
                // Example: from index 5 with 4 columns it checks 6 and 7; if hit 7 fits only one
                // per row, it returns 2, so Down lands on that wide hit.
                for (int i = index + 1; i < index + numColumns; i++)
                {
                    if (i >= _allSearchHitsRenderedSoFar.Count - 1) break;

                    var elementWidth = _allSearchHitsRenderedSoFar[i].Render().getBoundingClientRect().As<DOMRect>().width;
                    elementWidth = 0.99f * elementWidth; // We subtract a small % of the width to avoid any rounding errors wheren't you need to skip one more than intendeed
                    var newItems = (int)Math.Floor(parentWidth / elementWidth);
                    if (newItems < numColumns) return i - index;
                }
                return numColumns;
            }

            return numColumns;
        }
        /// <summary>
        /// The key under which locked facets are looked up in FacetsRenderer.LockedFacets. By
        /// default it is the global key shared with other renderers; WithFacetsLockKey gives this
        /// renderer its own, and WithoutFacetsLock sets null so no locked facets are restored.
        /// </summary>
        private string _facetsLockKey = FacetsRenderer.GlobalLockKey;

        /// <summary>
        /// Builds a new FacetsRenderer whose change callback first notifies OnFacetsChanged
        /// listeners and then reruns the search with the changed request through the debounced
        /// RefreshSearch. Call it before BeginSearch so the search passes its request to the
        /// facets. Calling it again replaces the previous facets renderer.
        /// </summary>
        public FacetsRenderer RenderFacets()
        {
            _facetsRenderer = new FacetsRenderer(sr =>
            {
                _onFacetsChanged?.Invoke(sr);
                RefreshSearch(sr);
            }, _facetsLockKey);
            _facetsRenderer.Clear();
            _hasFacets = true;
            return _facetsRenderer;
        }
        /// <summary>
        /// Sent to CommandManager when the results component is mounted, and used by TryHandleMove
        /// to decide whether a missing active hit counts as index 0.
        /// </summary>
        private SearchAreaPosition _searchAreaPosition = SearchAreaPosition.Full;
        /// <summary>
        /// Receives the hit count and a status text. BeginSearch resets it with (0, null), and only
        /// page-1 fetches report a real count.
        /// </summary>
        private Action<int, string> _updateResultsCount = null;

        public SearchRenderer WithPosition(SearchAreaPosition searchAreaPosition)
        {
            _searchAreaPosition = searchAreaPosition;
            return this;
        }
        public SearchRenderer WithOnSearch(EventHandler<(SearchRequest, int, int, SearchStats)> onSearch)
        {
            this._onThisSearch += onSearch;
            return this;
        }

        /// <summary>
        /// Replaces the request without starting a search. LastSearchQueryUID is cleared so hits
        /// rendered before the next server answer do not carry the previous query's id.
        /// </summary>
        public SearchRenderer WithRequest(SearchRequest request)
        {
            _request = request;
            LastSearchQueryUID = null;
            return this;
        }

        private string[] _endpointExtraPath = Array.Empty<string>();

        /// <summary>
        /// The segments are passed to API.Search.GetAsync and to the facets request as an extra
        /// endpoint path.
        /// </summary>
        public SearchRenderer WithEndpoint(params string[] path)
        {
            _endpointExtraPath = path;
            return this;
        }

        /// <summary>
        /// Always outputs the stored array, but returns true only when it is non-null and has at
        /// least one segment.
        /// </summary>
        public bool TryGetEndpoint(out string[] path)
        {
            path = _endpointExtraPath;
            return _endpointExtraPath != null && _endpointExtraPath.Any();
        }

        public SearchRenderer WithoutRanking()
        {
            HasRanking = false;
            return this;
        }

        public SearchRenderer WithSortQuery()
        {
            HasSortQueryRanking = true;

            return this;
        }

        private Action<Node, CardContent> _customizeCard = null;

        /// <summary>
        /// Composes customizers instead of replacing them: after WithCardCustomizer(A) and
        /// WithCardCustomizer(B), each card is passed to A and then to B. The result runs in
        /// RenderOneSearchHit before the per-type rendering, so it can change the header and body
        /// used there.
        /// </summary>
        public SearchRenderer WithCardCustomizer(Action<Node, CardContent> customizeCard)
        {
            if (_customizeCard is not null)
            {
                var old = _customizeCard;
                this._customizeCard = (n, c) =>
                {
                    old(n, c);
                    customizeCard(n, c);
                };
            }
            else
            {
                _customizeCard = customizeCard;
            }

            return this;
        }

        private Func<IFacetRenderer, bool> _facetsFilter = null;

        /// <summary>
        /// Read when BeginSearch passes it to the facets renderer, so a change only applies to the
        /// next search.
        /// </summary>
        public SearchRenderer WithFacetsFilter(Func<IFacetRenderer, bool> filter)
        {
            this._facetsFilter = filter;
            return this;
        }

        public SearchRenderer WithFacetsLockKey(string key)
        {
            _facetsLockKey = key;
            return this;
        }

        public SearchRenderer WithoutFacetsLock()
        {
            _facetsLockKey = null;
            return this;
        }

        /// <summary>
        /// Page size handed to the SearchResultsComponent, which passes it back to GetSearchResults
        /// for every page.
        /// </summary>
        private int _resultsPerPage = 10;

        public SearchRenderer WithResultsPerPage(int resultsPerPage)
        {
            this._resultsPerPage = resultsPerPage;
            return this;
        }

        /// <summary>
        /// When set, BeginSearch shows this component instead of querying whenever the query text
        /// is blank and the request has no filters, target UIDs or target query.
        /// </summary>
        private Func<IComponent> _emptySearchGenerator = null;

        public SearchRenderer WithEmptySearchPage(Func<IComponent> emptySearchGenerator)
        {
            this._emptySearchGenerator = emptySearchGenerator;
            return this;
        }

        private bool _wrapResults = false;

        /// <summary>
        /// Wrapping and horizontal scrolling exclude each other: each switch turns the other off,
        /// so the last call wins. Wrapping also makes PreviousPage and NextPage step by rows.
        /// </summary>
        public SearchRenderer WrapResults()
        {
            this._wrapResults = true;
            this._horizontalScroll = false;
            return this;
        }

        private bool _horizontalScroll = false;
        private bool _noScrolling = false;

        /// <summary>
        /// BeginSearch then skips the size and scroll setup of the results component, leaving its
        /// height to the content.
        /// </summary>
        public SearchRenderer NoScrolling()
        {
            this._noScrolling = true;
            return this;
        }

        public SearchRenderer HorizontalScroll()
        {
            this._horizontalScroll = true;
            this._wrapResults = false;
            return this;
        }

        /// <summary>
        /// Copied from the page-1 answer; they choose which status text goes to the results-count
        /// callback.
        /// </summary>
        private bool _incompleteResults = false;
        private bool _stillIndexing = false;
        private IComparer<SearchHit> _customResultsSorter = null;
        private Func<SearchRequest, int, IComponent> _noResultsMessage = null;
        /// <summary>
        /// Starts with an empty query object, so BeginSearch can read Query.Value even when
        /// WithRequest was never called.
        /// </summary>
        private SearchRequest _request = new(string.Empty) { Query = new SearchQuery() };

        public SearchRenderer WithCustomSorter(IComparer<SearchHit> customResultsSorter)
        {
            this._customResultsSorter = customResultsSorter;
            return this;
        }

        /// <summary>
        /// Public form that ignores the upgrade count; both overloads store the same two-argument
        /// delegate that BeginSearch calls.
        /// </summary>
        public SearchRenderer WithNoResultsMessage(Func<SearchRequest, IComponent> creator)
        {
            this._noResultsMessage = (sr, i) => creator(sr);
            return this;
        }

        internal SearchRenderer WithNoResultsMessage(Func<SearchRequest, int, IComponent> creator)
        {
            this._noResultsMessage = creator;
            return this;
        }

        /// <summary>
        /// Picks one of three panels. isEmpty starts from blank query text and is then cleared by
        /// any scope (target UIDs or target query) or a request marked as having no results. Empty
        /// gives the type-to-search panel; otherwise a positive upgrade count gives the upgrade
        /// panel; otherwise the themed no-results illustration with help text and one action
        /// button.
        /// </summary>
        private IComponent DefaultNoResultsMessage(SearchRequest sr, int proCount)
        {
            // True only when the page URL contains the main search route; it limits the upgrade
            // button below to that page.
            bool isMainSearch = H5.Core.dom.window.location.href.Contains("#/search");
            var isEmpty = sr is null || sr.Query is null || string.IsNullOrWhiteSpace(sr.Query.Value);

            if (sr.TargetUIDs is not null && sr.TargetUIDs.Length > 0)
            {   // There are scopes, we are looking inside targets
                isEmpty = false;
            }

            if (sr.TargetUIDs is not null && sr.TargetUIDs.Length > 0)
            {   // There are scopes, we are looking inside targets
                isEmpty = false;
            }

            if (sr.TargetQuery is not null)
            {   // There are scopes, we are looking inside targets
                isEmpty = false;
            }

            if(sr.IsMarkedAsNoResults)
            { // It's a generated search. Should never have empty impression.
                isEmpty = false;
            }
            

            var panel = UI.VStack().WS().PB(16)
                          .AlignItemsCenter()
                          .Class("search-no-results");
            if (isEmpty)
            {   // No value
                panel.Add(
                        UI.Image("./assets/img/icons/search-in-file.svg")
                          .MaxWidth(150.px())
                          .Width(50.percent())
                    );
                panel.Add(
                      UI.TextBlock(T.t("Type to start a search..."))
                        .Medium().SemiBold().PT(8));
            }
            else if (proCount > 0)
            {   // Pro results
                panel.Add(
                    UI.Image("./assets/img/icons/pro.svg")
                        .MaxWidth(150.px())
                        .Width(50.percent())
                );
                // The count is formatted with a thousands separator, and exactly one hidden result
                // gets the singular wording.
                panel.Add(
                    UI.TextBlock(proCount > 1 ? T.t($"Unlock {proCount:n0} more results when you upgrade to Pro") : T.t($"Unlock one more result when you upgrade to Pro"))
                        .Medium().SemiBold().PT(8)
                );
                panel.Add(
                      UI.TextBlock("Curiosity Pro unlocks search on file contents, GPT-4 access and more!")
                        .Secondary()
                        .PT(8)
                    );
                panel.Add(ProButton());
            }
            else
            {   // There is text in the search box (or there are filters)

                // Switches the illustration by the current theme.
                panel.Add(
                     UI.Image(UI.Theme.IsLight ? "./assets/img/illustrations/no-results.svg" : "./assets/img/illustrations/no-results-dark.svg")
                          .MaxWidth(400.px())
                          .Width(40.percent())
                          .Class("search-no-results-illustration")

                    );
                panel.Add(
                    UI.TextBlock(T.t("Nothing turned up"))
                        .Medium().SemiBold().Class("search-no-results-title") );
                // Both texts are rendered as HTML so their embedded links work.
                panel.Add(
                      UI.TextBlock(T.t($"You may want to try using different keywords, checking for typos, or adjusting your filters. <a href='{DocsLinks.UsingSearch}' target='_blank'>Learn more about search</a>."), treatAsHTML: true)
                        .PT(16)
                        .PR(32)
                        .PL(32)
                        .TextCenter()
                    ); 
                panel.Add(                        
                    UI.TextBlock(T.t($"Not the results you expect? <a href='{DocsLinks.Feedback}' target='_blank'>Give feedback</a>"), treatAsHTML: true)
                        .PT(16)
                        .PR(32)
                        .PL(32)
                        .TextCenter()
                        .Secondary()
                    );
                // Shows the upgrade button only on the main search page when the app flag checked
                // first is false and file-content extraction is reported off (a missing setting
                // counts as on); otherwise the partial-matches button.
                panel.Add(UI.If(!App.IsSetapp && isMainSearch && !(App.InterfaceSettings?.Features?.FileContentExtraction ?? true), ProButton(), PartialMatchesButton(sr)));
            }

            return panel;
        }

        /// <summary>
        /// Returns an empty component when there are no tokens or every token is ignored, partial
        /// or quoted; an empty token list counts as that, since All is true for it. On click, each
        /// remaining token is wrapped in asterisks and marked partial, e.g. budget becomes *budget*
        /// while a quoted phrase is left as is, and the search restarts.
        /// </summary>
        private IComponent PartialMatchesButton(SearchRequest sr)
        {
            var tokens = sr?.Query?.Tokens;
            if (tokens is null || tokens.All(t => t.Ignore || t.IsPartial || t.IsQuoted))
            {
                return UI.Empty();
            }

            return UI.Button(T.t("Search for partial matches"))
                     .Primary()
                     .SetIcon(UIcons.MagicWand)
                     .PT(16)
                     .OnClick(() =>
                     {
                         // Edits the tokens of the request passed in, which is normally the live
                         // _request object, then makes it current and starts a new search.
                         foreach (var tk in sr.Query.Tokens.Where(t => !t.Ignore && !t.IsPartial && !t.IsQuoted))
                         {
                             tk.Text = "*" + tk.Text + "*";
                             tk.IsPartial = true;
                         }
                         _request = sr;
                         BeginSearch();
                     });
        }

        /// <summary>
        /// Returns nothing, so it cannot be chained like the other configuration methods.
        /// </summary>
        internal void WithResultsCount(Action<int, string> setResultsCount)
        {
            this._updateResultsCount = setResultsCount;
        }

        public SearchRenderer WithRenderer(Func<SearchHit, List<RenderedSearchResult>, RegExp, IComponent> renderer)
        {
            this._searchHitRenderer = renderer;
            this._searchHitCustomizer = null;
            return this;
        }

        /// <param name="keepPadding">The customized content keeps a result's inner spacing instead of filling the row to its edges.</param>
        /// <param name="customizeOnlyOnRender">The customizer runs when the result is first drawn; a later redraw of the node leaves that row as it is.</param>
        public SearchRenderer WithCustomizedRenderer(Func<SearchHit, RenderedSearchResult, ReplacedResult> renderer, bool keepOnTab = true, bool keepPadding = false, bool customizeOnlyOnRender = false)
        {
            // Clears any full renderer, so the default row plus this customizer is used from the
            // next render on.
            this._searchHitCustomizer = renderer;
            this._searchHitCustomizerKeepOnTab = keepOnTab;
            this._searchHitCustomizerKeepPadding = keepPadding;
            this._searchHitCustomizeOnlyOnRender = customizeOnlyOnRender;
            this._searchHitRenderer = null;
            return this;
        }

        /// <summary>
        /// Debounced by 125 ms: quick repeated calls end in one refresh that uses the last non-null
        /// request. The pending search is cancelled, the existing component is cleared with a new
        /// token and its first page is rendered again; nothing is rebuilt. If BeginSearch replaced
        /// the component during the wait, the check below skips the refresh.
        /// </summary>
        public void RefreshSearch(SearchRequest r = null)
        {
            window.clearTimeout(_debounceRenderFirstPage);
            var sr = _searchResultsRenderer;
            _debounceRenderFirstPage = window.setTimeout((_) =>
            {
                if (r is not null)
                {
                    _request = r;
                }

                if (sr == _searchResultsRenderer)
                {
                    if (_previousSearchCancellationSource is not null)
                    {
                        _previousSearchCancellationSource.Cancel();
                        _previousSearchCancellationSource = null;
                    }
                    // The new source becomes the one that the next RefreshSearch or BeginSearch
                    // cancels, and the component is cleared under its token.
                    var source = new CancellationTokenSource();
                    _previousSearchCancellationSource = source;
                    var innerToken = source.Token;
                    _searchResultsRenderer.Clear(innerToken);

                    _searchResultsRenderer.RenderFirstPageAsync().FireAndForget();
                }

            }, 125);
        }


        private CancellationTokenSource _previousSearchCancellationSource;
        public SearchRenderer WithSelection()
        {
            _selectionEnabled = true;
            return this;
        }
        private bool _selectionEnabled = false;
        /// <summary>
        /// Listeners accumulate; they run before each facets-triggered refresh and after locked
        /// facets are restored into the request on page 1.
        /// </summary>
        public SearchRenderer OnFacetsChanged(Action<SearchRequest> onFacetsChanged)
        {
            _onFacetsChanged += onFacetsChanged;
            return this;
        }
        public void ClearCachedQuery()
        {
            _cachedQueryUID = null;
        }

        /// <summary>
        /// Starts a new search: clears cached renders, applies global settings to the request,
        /// resets the count, cancels the previous search and trims the global map. A blank request
        /// with an empty-search page shows that page and stops. Otherwise it builds a new results
        /// component with its page loader, hit generator and no-results factory, wires deletion
        /// handling and mounting, and either shows no results at once or renders the first page
        /// after 50 ms.
        /// </summary>
        public void BeginSearch()
        {
            CachedRenders.Clear();
            // These settings change the live request itself, so they remain in it for later pages
            // and refreshes.
            if (App.InterfaceSettings.HasVectorSearch && App.InterfaceSettings.DisableAISearch)
            {
                _request.VectorSearchMode = VectorSearchMode.NoVectorSearch;
            }
            if (App.InterfaceSettings.DisableFuzzySearch)
            {
                _request.Fuzziness = 0;
            }
            _updateResultsCount?.Invoke(0, null);
            if (_previousSearchCancellationSource is not null)
            {
                _previousSearchCancellationSource.Cancel();
                _previousSearchCancellationSource = null;
            }
            // Run at every search start, so the static map cannot grow without bound across
            // searches.
            TrimGlobalMap();

            if (_emptySearchGenerator is not null && string.IsNullOrWhiteSpace(_request.Query.Value) && !_request.Filters.Any() && _request.TargetUIDs is null && _request.TargetQuery is null)
            {
                // Wrapped in a div with isolation and hidden overflow. Facets are cleared so none
                // from an earlier search remain beside the empty page.
                var div = UI.Div(UI._("h-100", "w-100", "d-flex", "flex-column"), _emptySearchGenerator().Render());
                div.style.setProperty("isolation", "isolate");
                div.style.overflow = "hidden";

                if (_hasFacets)
                {
                    _facetsRenderer.Clear();
                }

                _resultsContainer.Value = UI.Raw(div).S();
                return;
            }

            // Owned by this search; a later RefreshSearch or BeginSearch cancels it, and the
            // results component receives its token.
            var source = new CancellationTokenSource();
            _previousSearchCancellationSource = source;
            var innerToken = source.Token;

            // The facets get a clone of the request, so their own edits do not reach the live
            // request until their callback hands one back.
            if (_hasFacets)
            {
                _facetsRenderer
                    .WithFacetsFilter(_facetsFilter)
                    .WithInitialRequest(_request.Clone());
            }
            // Local to this search and captured by the closures below, so a new BeginSearch starts
            // with fresh maps while the old closures keep the old ones.
            var renderedResults = new Dictionary<UID128, IComponent>();
            var deletedResults = new HashSet<UID128>();
            // Total count reported by the most recent page fetch; _OnDeleteNodes compares the
            // number of deleted hits against it.
            long numberOfResultsFromPaginationManagerLastRender = 0;
            // Cleared before the new component renders, so navigation never mixes hits of two
            // searches.
            this._allSearchHitsRenderedSoFar.Clear();
            this._searchResultsRenderer = new SearchResultsComponent(async (p, s, ct) =>
             {
                 var result = await GetSearchResults(p, s, ct);
                 numberOfResultsFromPaginationManagerLastRender = result.TotalCount;
                 return result;
             },
                (searchHits, pageIndex, totalCount) => Enumerable(searchHits, pageIndex, totalCount),
                _wrapResults,
                _horizontalScroll,
                _selectionEnabled,
                _resultsPerPage,
                (proCount) =>
                {
                    // A custom message wins; when none is configured or it returns null, the
                    // default panel is built.
                    var noResult = _noResultsMessage?.Invoke(_request, proCount);
                    if (noResult == null)
                    {   // Use default
                        return DefaultNoResultsMessage(_request, proCount);
                    }

                    return noResult;
                },
                innerToken
            );
            // A lambda rather than a value, so it reflects the cache id of the latest server
            // answer when the component asks.
            _searchResultsRenderer.OpenAllPages = () => AutoOpenIfCached && !UID128.IsNull(_cachedQueryUID);

            // Registration waits for mounting because the parent preview modal, if any, can only
            // be found once the component is in the page. The deletion handler is added here and
            // removed when the component is removed, so a discarded component stops reacting to
            // deletions.
            _searchResultsRenderer.WhenMounted(() => {
                if (NodePreview.TryGetParentModalUID(_searchResultsRenderer, out var parentID))
                    {
                        CommandManager.RegisterSearchArea(this, _searchAreaPosition, parentID);
                    }
                    else
                    {
                        CommandManager.RegisterSearchArea(this, _searchAreaPosition, null);
                    }

                    API.Nodes.NodesDeleted += _OnDeleteNodes;
                    _searchResultsRenderer.WhenRemoved(() =>
                    {
                        API.Nodes.NodesDeleted -= _OnDeleteNodes;
                    });
            });

            // Fades the rendered hit of each deleted node and records it; UIDs that were never
            // rendered are skipped, and the set counts each node once. When the deleted count
            // equals the server's total, every result is gone and the search is refreshed.
            // Example: total 2, both deleted, so 2 == 2 and RefreshSearch runs.
            void _OnDeleteNodes(ReadOnlyArray<UID128> uids)
            {
                foreach (var result in uids)
                {
                    if (!renderedResults.TryGetValue(result, out var component))
                    {
                        continue;
                    }

                    component.Fade();
                    renderedResults.Remove(result);
                    deletedResults.Add(result);
                }
                if (deletedResults.Count == numberOfResultsFromPaginationManagerLastRender) RefreshSearch();
            }

            // An iterator, so hits are rendered as the component enumerates them. firstWithNode
            // resets on each call, so the tip is registered on the first hit of every page.
            IEnumerable<IComponent> Enumerable(SearchHit[] searchHits, int pageIndex, int totalCount)
            {
                var firstWithNode = true;
                var _searchHits = ReorderIfNeeded(searchHits, pageIndex);
                foreach (var searchHit in _searchHits)
                {
                    IComponent hit = _searchHitRenderer is not null ?
                        UI.Class(UI.Class(_searchHitRenderer(searchHit, this._allSearchHitsRenderedSoFar, this._highlightPattern), "rendered-search-result-custom"), "result")
                        : RenderSearchHit(searchHit, this._allSearchHitsRenderedSoFar, -1);

                    // Keyed by node UID so deletion events can find the component; a later hit for
                    // the same node overwrites the entry.
                    renderedResults[searchHit.Node.UID] = hit;

                    if (firstWithNode)
                    {
                        Tutorial.RegisterTip(UserTips.TipSearchResultInfo, hit, TutorialItem.Tooltip(T.t("Right Click for More"), T.t("Access extra options with a simple right-click. Add results to a space, save it to your favorites, and more."), "", null), false);
                    }

                    yield return hit;
                    // After the first hit of page 0, when the query is a single token that parsed
                    // to this hit's node and more results exist, inserts a heading so the
                    // remaining hits read as related to that node.
                    if (pageIndex == 0 && firstWithNode && totalCount > 1 && _request.Query is not null && _request.Query.Tokens != null && _request.Query.Tokens.Count == 1 && _request.Query.Tokens.First().ParsedAsUID == searchHit.Node.UID)
                    {
                        var nodeStyle = NodeRenderer.GetStyle(searchHit.Node.Type);
                        yield return UI.TextBlock(T.t($"Results related to {Labels.Get(searchHit.Node, nodeStyle.LabelField)}"))
                                      .SemiBold().Secondary().PT(24).PB(8);
                    }
                    firstWithNode = false;
                }
            }
            // Starts collapsed; GetSearchResults shows it only when it adds a hint.
            _didYouMeanContainer = UI.Stack()
                .WS()
                .Collapse()
                .Class("search-area-did-you-mean");

            var searchAreaContainer = UI.Stack()
                .S()
                .Children(
                    _didYouMeanContainer,
                    UI.Class(_searchResultsRenderer.WS(), "search-area")
                )
                .OverflowHidden()
                .Class("search-area-container");

            // Horizontal layouts scroll on the x axis, all others on the y axis.
            if (!_noScrolling)
            {
                _searchResultsRenderer.H(10).Grow(1);
                if (_horizontalScroll)
                {   // Scroll X
                    _searchResultsRenderer.ScrollX();
                }
                else
                {   // Scroll xy 
                    _searchResultsRenderer.ScrollY();
                }
            }

            // Swaps the visible content; the ResultsContainer wrapper follows the observable.
            _resultsContainer.Value = searchAreaContainer;

            // No page loader call is made; the no-results panel is shown with an upgrade count of
            // 0 and the count is reset.
            if (_request.IsMarkedAsNoResults)
            {   // Don't execute any query, we know that there was no results (used by frontends)
                if (_hasFacets)
                {
                    _facetsRenderer.Clear();
                }
                _searchResultsRenderer.ShowNoResults(0);
                _updateResultsCount?.Invoke(0, null);
            }
            else
            {
                // Waits 50 ms and renders only if no newer BeginSearch has replaced the component
                // in the meantime.
                window.clearTimeout(_debounceRenderFirstPage);
                var sr = _searchResultsRenderer;
                _debounceRenderFirstPage = window.setTimeout((_) =>
                {
                    if (sr == _searchResultsRenderer)
                    {
                        _searchResultsRenderer.RenderFirstPageAsync().FireAndForget();
                    }
                }, 50);
            }

            // A case-insensitive prefix check on the query text; the comparison to true also skips
            // a missing query or value.
            if (_request?.Query?.Value?.ToLower()?.StartsWith(_roll) == true)
            {
                DoRoll();
            }
        }

        /// <summary>
        /// When a page mixes grid tiles and list rows, groups them so the tiles stay together. Page
        /// 0 leads with the kind of its first hit; later pages lead with the kind that ended the
        /// previous page. OrderBy is stable, so each group keeps its order. Example: page 0 [list,
        /// image, list, image] becomes [list, list, image, image]; the next page [list, image] then
        /// becomes [image, list].
        /// </summary>
        private SearchHit[] ReorderIfNeeded(SearchHit[] searchHits, int pageIndex)
        {
            bool[] willShowAsGrid = searchHits.Select(sh => ShouldShowInGrid(sh.Node)).ToArray();
            if (willShowAsGrid.Any(v => v) && willShowAsGrid.Any(v => !v))
            {
                var willBeGrid = pageIndex == 0 ? willShowAsGrid[0] : this._lastWasGrid;
                if (willBeGrid)
                {
                    searchHits = searchHits.Select((sh, i) => (sh, willShowAsGrid[i])).OrderBy(x => x.Item2 ? 0 : 1).Select(x => x.Item1).ToArray();
                }
                else
                {
                    searchHits = searchHits.Select((sh, i) => (sh, willShowAsGrid[i])).OrderBy(x => x.Item2 ? 1 : 0).Select(x => x.Item1).ToArray();
                }
            }

            // The page must have at least one hit, since Last throws on an empty array.
            this._lastWasGrid = ShouldShowInGrid(searchHits.Last().Node);
            return searchHits;
        }

        /// <summary>
        /// Collects keys first and removes them afterwards, because removing from a Dictionary
        /// while enumerating it throws.
        /// </summary>
        private static void TrimGlobalMap()
        {
            var toRemove = new List<UID128>();
            foreach (var entry in GlobalRenderedHits)
            {
                if (entry.Value.Deref() == null)
                {
                    toRemove.Add(entry.Key);
                }
            }
            foreach (var uid in toRemove)
            {
                GlobalRenderedHits.Remove(uid);
            }
        }

        /// <summary>
        /// Page loader for the results component. Page 1 resets facets, restores locked facets,
        /// drops the cache id and clears the hints. Every page calls the server, raises the search
        /// events, checks for a newer fetch and stores highlight and cache id. Page 1 also adopts
        /// the server's request while keeping the client's scopes, and builds hints, facets and the
        /// count text. The page is then optionally sorted and flagged for vector hits.
        /// </summary>
        public async Task<SearchHitsPage> GetSearchResults(int pageNumber, int pageSize, CancellationToken cancellationToken)
        {
            if (pageNumber == 1)
            {
                if (_hasFacets)
                {
                    _facetsRenderer.Clear();

                    // Locked facets saved under this renderer's key are written into the request
                    // before the call, and listeners are told about the changed request.
                    if (_facetsLockKey is not null && FacetsRenderer.LockedFacets.TryGetValue(_facetsLockKey, out var lockedFacets))
                    {
                        FacetsRenderer.ApplySavedFacetsToRequest(lockedFacets, _request);
                        _onFacetsChanged?.Invoke(_request);
                    }
                }
                ClearCachedQuery();
                _didYouMeanContainer.Clear();
                _didYouMeanContainer.Collapse();

            }

            // Makes sure a query object exists, because later code and the server request read its
            // fields.
            _request.Query ??= new() { Value = "", Tokens = new() };
            _lastRetrievedSearch++;
            var searchID = _lastRetrievedSearch;

            // Snapshot of the client-side scope, similarity and merge settings. On page 1 the
            // request from the server's answer replaces _request, and these values are written
            // back into it afterwards. The UID arrays are copied with ToArray, so the snapshot
            // does not change with the request's arrays.
            var currentValues = new
            {
                TargetUIDs = _request.TargetUIDs?.ToArray() ?? Array.Empty<UID128>(),
                ExcludeUIDs = _request.ExcludeUIDs?.ToArray() ?? Array.Empty<UID128>(),
                TargetQuery = _request.TargetQuery,
                ExcludeQuery = _request.ExcludeQuery,
                SimilarTo = _request.SimilarityRanking?.SimilarTo,
                NotSimilarTo = _request.SimilarityRanking?.NotSimilarTo,
                SimilarQuery = _request.SimilarityRanking?.SimilarQuery,
                NotSimilarQuery = _request.SimilarityRanking?.NotSimilarQuery,
                MergeToRelated = _request.MergeRelated,
                ExpandRelated = _request.ExpandRelated,
                PreMergeTargetQuery = _request.PreMergeTargetQuery,
                SortQuery = _request.SortQuery
            };
            var results = await API.Search.GetAsync(
                                _request,
                                pageNumber,
                                pageSize,
                                _cachedQueryUID,
                                _endpointExtraPath,
                                cancellationToken
                            );

            if (pageNumber == 1)
            {
                _firstPageLoaded?.Invoke(results);
            }

            // Throws OperationCanceledException when this search was cancelled during the call, so
            // nothing below runs for it.
            cancellationToken.ThrowIfCancellationRequested();

            // The count arrives as a string; int.Parse throws if it is not an integer.
            var count = int.Parse(results.Count);
            var procount = 0;
            if (count > 0)
            {   // Has results
                // An upgrade button is added to the hint area only when there are results and the
                // hidden count parses to more than zero.
                if(int.TryParse(results.ProCount, out procount)) {
                    if(procount > 0) {  // Has pro results. 
                        _didYouMeanContainer.Show();
                        _didYouMeanContainer.PB(16);
                         _didYouMeanContainer.Add(UI.Button(procount > 1 ? T.t($"Unlock {procount:n0} more results when you upgrade to Pro") :  T.t($"Unlock one more result when you upgrade to Pro"))
                                                   .SetIcon(Emoji.GreenHeart)
                                                   .AlignCenter()
                                                   .Background("var(--tss-secondary-background-color)")
                                                   .OnClickSpinWhile(() => UpgradeToPro.ShowUpgradeModal(UpgradeToPro.Reason.SearcResults)));
                    }
                }

                
            }

            RaiseOnSearch(_request, pageNumber, count, results.Stats);

            // Another fetch started while this one awaited the server. An empty page is returned
            // so stale hits are not drawn.
            if (_lastRetrievedSearch != searchID)
            {
                console.error("searchID changed, chould have been cought by cancelation token.");
                return new SearchHitsPage { Results = null, TotalCount = 0 };
            }

            LastSearchQueryUID = results.SearchQueryUID;

            // The pattern is compiled with the global, multiline and case-insensitive flags.
            if (!string.IsNullOrWhiteSpace(results.Highlight))
            {
                this._highlightPattern = new(results.Highlight, "gmi");
            }
            else
            {
                this._highlightPattern = null;
            }

            // A missing cache id leaves the current one, which page 1 has already cleared.
            var cachedQuery = results.QueryCache;
            if (!(cachedQuery == null))
            {
                _cachedQueryUID = cachedQuery;
            }

            // Only page 1 adopts the server's request, because the server may rewrite tokens
            // (alternatives, parsed entities) that the hints below are built from.
            if (results.Request != null && pageNumber == 1)
            {
                _request = results.Request;
                _request.TargetUIDs = (ReadOnlyArray<UID128>)currentValues.TargetUIDs;
                _request.ExcludeUIDs = (ReadOnlyArray<UID128>)currentValues.ExcludeUIDs;
                _request.TargetQuery = currentValues.TargetQuery;
                _request.ExcludeQuery = currentValues.ExcludeQuery;
                if (_request.SimilarityRanking != null)
                {
                    _request.SimilarityRanking.SimilarTo = currentValues.SimilarTo;
                    _request.SimilarityRanking.NotSimilarTo = currentValues.NotSimilarTo;
                    _request.SimilarityRanking.SimilarQuery = currentValues.SimilarQuery;
                    _request.SimilarityRanking.NotSimilarQuery = currentValues.NotSimilarQuery;
                }

                _request.MergeRelated = currentValues.MergeToRelated;
                _request.ExpandRelated = currentValues.ExpandRelated;
                _request.PreMergeTargetQuery = currentValues.PreMergeTargetQuery;
                _request.SortQuery = currentValues.SortQuery; 
                _incompleteResults = results.Incomplete;
                _stillIndexing = results.StillIndexing;

                // Updates the ranking button's icon to the returned sort mode; modes whose order
                // is 0 are not listed and leave the icon unchanged.
                if (this._rankingElement is not null)
                {
                    var mod = GetTextAndIconFor(_request.SortMode);
                    if (mod.Item1 > 0)
                    {
                        _rankingElement.SetIcon(mod.Item3 + " search-box-transparent-icon");
                    }
                }

                var tokens = results.Request.Query.Tokens;

                for (var i = 0; i < tokens.Count; i++)
                {
                    // The for variable is shared by every closure created in the loop, so each
                    // iteration copies the index for the click handlers.
                    var iLocal = i;
                    var tk = tokens[i];
                    if (tk.Alternatives?.Length > 0)                    // We have alternatives (did you mean)
                    {
                        HTMLElement didYouMean = null;

                        // Tokens parsed as NeedsDecoding or ExistsFilter get no suggestion row
                        // even when they carry alternatives.
                        if (tk.ParsedAs != QueryTokenType.NeedsDecoding && tk.ParsedAs != QueryTokenType.ExistsFilter)
                        {
                            didYouMean = UI.Div(UI._("d-inline-flex text-nowrap small text-muted", text: T.t("Did you mean:")));
                            for (int j = 0; j < tk.Alternatives.Length; j++)
                            {
                                var alt = tk.Alternatives[j];
                                var btn = UI.Button(UI._("m-0 p-0 tss-btn tss-btn-default tss-btn-linkonhover tss-btn-nominsize tss-fontsize-xsmall", text: alt.Text));
                                var btnSpan = UI.Span(UI._("pl-2"));
                                // Handle ugly vertical alignment
                                btn.style.setProperty("margin-top", "-3px", "important");

                                // Removes the suggestion row, puts the alternative in the token's
                                // place, restores stored text if the alternative's text is a
                                // stored UID key, clears both tokens' alternatives, and searches
                                // again with the server's request, which now holds the
                                // alternative.
                                btn.onclick = (evt) =>
                                {
                                    UI.StopEvent(evt);
                                    didYouMean.@remove();

                                    tokens[iLocal] = alt;
                                    if (TryUnreplaceText(alt.Text, out var replacedText))
                                    {
                                        alt.Text = replacedText;
                                    }

                                    alt.Alternatives = null;
                                    tk.Alternatives = null;

                                    // Special case for recursion searches
                                    if (alt.Text == "recursion") alt.Alternatives = new(new[] { new QueryToken { Text = "recursion" } });

                                    _request = results.Request;
                                    this.BeginSearch();
                                };

                                // Each alternative after the first is preceded by "or".
                                if (j > 0)
                                {
                                    btnSpan.appendChild(UI.Span(UI._("pl-2 pr-2", text: T.t("or"))));
                                }

                                // An alternative that points at a node other than an abbreviation
                                // is relabelled with the node's label once it arrives, and its
                                // tooltip shows the node type's display name.
                                if (alt.ParsedAsNodeType != "_Abbreviation" && UID128.IsNull(alt.ParsedAsUID) == false)
                                {
                                    var nodeStyle = NodeRenderer.GetStyle(alt.ParsedAsNodeType);
                                    API.Aggregated.GetNodeLabel(alt.ParsedAsUID, nodeStyle.LabelField, r =>
                                    {
                                        btn.textContent = r;
                                        btn.title = nodeStyle.DisplayName;
                                    }, true);
                                }

                                // Each suggestion reads: original token text, an arrow, then the
                                // alternative's button.
                                btnSpan.appendChild(UI.Span(UI._(text: tk.Text)));
                                btnSpan.appendChild(UI.I(UI._("pl-1 pr-1 fal fa-arrow-alt-right")));
                                btnSpan.appendChild(btn);
                                didYouMean.appendChild(btnSpan);
                            }
                        }

                        if (didYouMean is not null)
                        {
                            _didYouMeanContainer.Show();
                            _didYouMeanContainer.PB(16);
                            _didYouMeanContainer.Add(UI.Raw(didYouMean));
                        }
                    }

                    // A token parsed as a node UID gets a note saying what it was recognised as,
                    // with a button to search for the text instead. The quoted token text is
                    // replaced by the node's label when that label arrives.
                    if (UID128.IsNull(tk.ParsedAsUID) == false)
                    {
                        var nodeStyle = NodeRenderer.GetStyle(tk.ParsedAsNodeType);

                        // If the token text is a valid UID with a stored replacement, the button
                        // shows that stored text instead.
                        var replacedText = UID128.IsValid(tk.Text) && TryUnreplaceText(tk.Text, out var t) ? t : tk.Text;
                        var entity = UI.Span(UI._(text: "'" + tk.Text + "'"));
                        var capturedAsEntity = UI.Div(UI._("d-inline-flex text-nowrap tss-fontsize-xsmall text-muted pb-1"),
                              entity,
                              UI.Span(UI._("pl-1", text: T.t($"was recognized as {nodeStyle.DisplayName}, ")))
                            );

                        // Turns the recognised token back into quoted text: the node's label when
                        // the node loads, otherwise the text as it stood. The UID and node type
                        // are cleared and the token is marked NodeAlreadyProcessed before the
                        // search is rerun.
                        async Task LinkNodeType()
                        {
                            capturedAsEntity.remove();

                            Node targetNode = null;
                            try
                            {
                                targetNode = await API.Nodes.GetAsync(tokens[iLocal].ParsedAsUID);
                                tokens[iLocal].Text = Labels.Get(targetNode, nodeStyle.LabelField);
                            }
                            catch
                            { // We couldn't find the node, leave as quoted
                            }

                            tokens[iLocal].ParsedAsUID = UID128.Empty;
                            tokens[iLocal].ParsedAs = QueryTokenType.NodeAlreadyProcessed;
                            tokens[iLocal].IsQuoted = true;
                            tokens[iLocal].ParsedAsNodeType = null;
                            _request = results.Request;
                            BeginSearch();
                        }

                        var btn = UI.Button(UI._("m-0 p-0 tss-btn tss-btn-default tss-btn-linkonhover tss-btn-nominsize tss-fontsize-xsmall", text: T.t($"search for '{replacedText}'")));
                        // Handle ugly vertical alignment
                        btn.style.setProperty("margin-top", "-1px", "important");

                        btn.onclick = e =>
                        {
                            UI.StopEvent(e);
                            // Started without awaiting; the click handler returns at once.
                            Task.Run(LinkNodeType);
                        };
                        capturedAsEntity.appendChild(btn);

                        capturedAsEntity.appendChild(UI.Span(UI._("pl-1", text: " instead?")));
                        _didYouMeanContainer.Add(UI.Raw(capturedAsEntity));
                        _didYouMeanContainer.Show();
                        _didYouMeanContainer.PB(16);
                        API.Aggregated.GetNodeLabel(tk.ParsedAsUID, nodeStyle.LabelField, r =>
                        {
                            entity.textContent = r;
                            entity.title = nodeStyle.DisplayName;
                        }, true);
                    }

                }
            }

            // Facets load only for page 1 and only when the facets renderer is empty, so later
            // pages do not reload them. The request is cloned and the current cache id is passed
            // in its headers.
            if (_hasFacets)
            {
                if (this._facetsRenderer.IsEmpty && pageNumber == 1)
                {
                    var facets_request = _request.Clone();
                    var facets_cachedQuery = _cachedQueryUID;
                    if (facets_request == null)
                    {
                        console.log("Null facets request");
                        console.log(facets_request);
                        console.log(_request);
                    }

                    this._facetsRenderer.UpdateFacets(_endpointExtraPath, count, facets_request, API.Search.GetSearchHeaders(facets_cachedQuery), (stats) => RaiseOnFacets(_request, count, stats), cancellationToken);
                }
            }

            // At most one status text is reported, with incomplete results taking priority: when
            // both flags are set, only the first text is sent.
            string incompleteMessage = _incompleteResults ? T.t("(some of your search terms found too many results, search results might be incomplete)") : "";
            string stillIndexingMessage = _stillIndexing ? T.t("(we're still indexing your data, search results might be incomplete)") : "";

            if (_updateResultsCount != null && pageNumber == 1)
            {
                _updateResultsCount(count, _incompleteResults ? incompleteMessage : _stillIndexing ? stillIndexingMessage : "");
            }

            // Sorts each page on its own, so the order holds within a page, not across pages.
            // Example: page 1 holds hits C and A and page 2 holds B; the result is A, C, then B.
            if (_customResultsSorter != null)
            {
                List<SearchHit> sortedResults = new(results.Results);
                sortedResults.Sort(_customResultsSorter);
                results.Results = new(sortedResults.ToArray());
            }

            // Marks each hit whose node UID is among the request's vector search results, so
            // AppendAnyFlags can add the AI flag.
            if (_request.VectorSearchResults != null)
            {
                foreach (var item in results.Results)
                {
                    item.FromVectorSearch = _request.VectorSearchResults.Contains(item.Node.UID);
                }
            }
            // ProCount falls back to 0 when the server's value does not parse.
            return new SearchHitsPage() { TotalCount = int.Parse(results.Count), Results = results.Results, ProCount = int.TryParse(results.ProCount, out var pc) ? pc : 0 };
        }

        /// <summary>
        /// The static and the per-instance event each have their own try/catch, so an exception
        /// from one group of listeners is logged and neither stops the other group nor the page
        /// load.
        /// </summary>
        private void RaiseOnSearch(SearchRequest sr, int page, int count, SearchStats stats)
        {
            try
            {
                OnAnySearch?.Invoke(null, (sr, page, count, stats));
            }
            catch (Exception e)
            {
                console.log(e);
            }
            try
            {
                this._onThisSearch?.Invoke(null, (sr, page, count, stats));
            }
            catch (Exception e)
            {
                console.log(e);
            }
        }

        private event Action<SearchResult> _firstPageLoaded;

        /// <summary>
        /// Every rendered hit of the current search, in the order drawn. Cleared by BeginSearch,
        /// appended to by RenderOneSearchHit and changed in place by RedrawSearchResult; all
        /// keyboard and hover activation reads this list.
        /// </summary>
        private List<RenderedSearchResult> _allSearchHitsRenderedSoFar = new();

        /// <summary>
        /// The renders of the hits drawn since the last search began, in order; a hit drawn again
        /// (the same hit of the same answer) is taken from here. A search box drops entries to
        /// have them drawn anew.
        /// </summary>
        public List<RenderedSearchResult> CachedRenders { get; } = new();

        /// <summary>
        /// Renders the hit again without adding it to the list, puts the new render at the old
        /// one's index, applies the customizer and flags, then places the new render inside the old
        /// row so the element already in the page keeps its spot. The hit's node must be in the
        /// list, since the lookup result is used directly as an index.
        /// </summary>
        private void RedrawSearchResult(SearchRenderer owner, SearchHit searchHit, List<RenderedSearchResult> allSearchHitsRenderedSoFar, int maxContentHeight)
        {
            if (_searchHitCustomizer is not null && _searchHitCustomizeOnlyOnRender) return;

            var rsr = RenderOneSearchHit(owner, searchHit, null, this._customizeCard, this._highlightPattern, maxContentHeight, LastSearchQueryUID, IsFolderRenderer, false);
            // Points the new render's redraw back at this method, so later changes to the node can
            // redraw it again.
            rsr.RedrawFrom = (_searchHit, _flash) => RedrawSearchResult(owner, _searchHit, allSearchHitsRenderedSoFar, maxContentHeight);

            var index = allSearchHitsRenderedSoFar.FindIndex(r => r.SearchHit.Node.UID == searchHit.Node.UID);
            var old = allSearchHitsRenderedSoFar[index];
            allSearchHitsRenderedSoFar[index] = rsr;

            if (_searchHitCustomizer is not null)
            {
                var customizedResult = _searchHitCustomizer(searchHit, rsr);
                if (customizedResult.Content != (IComponent)rsr)
                { // Add search result to renderer 
                    if (_searchHitCustomizerKeepPadding) customizedResult.Content.P(8);
                    rsr.ReplaceContent(customizedResult.Content, customizedResult.Title, customizedResult.Icon, searchHit, _searchHitCustomizerKeepOnTab);
                    HighlightComponent(customizedResult.Content, _highlightPattern);
                }

                AppendAnyFlags(searchHit, rsr);
            }
            else
            {
                AppendAnyFlags(searchHit, rsr);
            }


            old.ReplaceContent(UI.Class(UI.Class(rsr, "rendered-search-result-custom")
                           , "result"), rsr._title, rsr._icon, searchHit, true);
            HookRenderedHitEvents(allSearchHitsRenderedSoFar, rsr, _selectionEnabled);

            // The global map now holds the new render, so the next MaybeRedraw for this node
            // redraws that one.
            GlobalRenderedHits[searchHit.Node.UID] = new WeakRef<RenderedSearchResult>(rsr);
        }

        /// <summary>A hit rendered on its own, not added to a list of rendered hits.</summary>
        internal RenderedSearchResult RenderSearchHit(SearchHit searchHit, int maxContentHeight) => RenderSearchHit(searchHit, null, maxContentHeight);

        /// <summary>
        /// Returns the cached render when the same SearchHit object was rendered before in this
        /// search; the match is by reference, so a new SearchHit object for the same node is
        /// rendered again. A new render gets its redraw hook and a global map entry, has the
        /// customizer applied, is cached and receives its flags.
        /// </summary>
        internal RenderedSearchResult RenderSearchHit(SearchHit searchHit, List<RenderedSearchResult> allSearchHitsRenderedSoFar, int maxContentHeight)
        {
            var cached = CachedRenders.FirstOrDefault(c => ReferenceEquals(c.SearchHit, searchHit));
            if (cached != null) return cached;

            var rsr = RenderOneSearchHit(this, searchHit, allSearchHitsRenderedSoFar, this._customizeCard, this._highlightPattern, maxContentHeight, LastSearchQueryUID, IsFolderRenderer, this._selectionEnabled);
            rsr.RedrawFrom = (_searchHit, _flash) => RedrawSearchResult(this, _searchHit, allSearchHitsRenderedSoFar, maxContentHeight);
            GlobalRenderedHits[searchHit.Node.UID] = new WeakRef<RenderedSearchResult>(rsr);

            if (_searchHitCustomizer is not null)
            {
                var customizedResult = _searchHitCustomizer(searchHit, rsr);
                // A customizer that returns the row itself keeps the default content; anything
                // else is wrapped with the custom classes and placed inside the row.
                if (customizedResult.Content != (IComponent)rsr)
                { // Add search result to renderer 
                    if (_searchHitCustomizerKeepPadding) customizedResult.Content.P(8);
                    rsr.ReplaceContent(UI.Class(
                        UI.Class(customizedResult.Content, "rendered-search-result-custom")
                       , "result"), customizedResult.Title, customizedResult.Icon, searchHit,
                        _searchHitCustomizerKeepOnTab);
                    HighlightComponent(customizedResult.Content, _highlightPattern);
                    HookRenderedHitEvents(allSearchHitsRenderedSoFar, rsr, _selectionEnabled);
                }

                CachedRenders.Add(rsr);
                return AppendAnyFlags(searchHit, rsr);
            }

            CachedRenders.Add(rsr);
            return AppendAnyFlags(searchHit, rsr);
        }

        /// <summary>
        /// Adds the node's own flags and, for hits found by vector search, an "AI" flag with a
        /// tooltip.
        /// </summary>
        private static RenderedSearchResult AppendAnyFlags(SearchHit searchHit, RenderedSearchResult renderedSearchHit)
        {
            NodeFlags.AppendAnyFlags(searchHit.Node, renderedSearchHit);
            if (searchHit.FromVectorSearch)
            {
                NodeFlags.AppendCustomFlag("AI", renderedSearchHit, T.t("This result was suggested by the AI-search"));
            }
            return renderedSearchHit;
        }

        /// <summary>
        /// Static and shared by every rendered hit, so the mouse-enter check compares against the
        /// last position recorded on any hit.
        /// </summary>
        private static double _lastMouseX = 0;
        private static double _lastMouseY = 0;

        /// <summary>
        /// Adds a style element that spins the main element once over 4 seconds and sets a body
        /// background image, then removes that element after 4010 ms, just after the animation
        /// ends. The inline background image set on the body stays.
        /// </summary>
        private static void DoRoll()
        {
            var styleElement = (HTMLStyleElement)document.createElement("style");
            styleElement.type = "text/css";
            styleElement.appendChild(document.createTextNode("@keyframes roll{100%{transform:rotate(360deg)}}body>#main{animation-name:roll;animation-duration:4s;animation-iteration-count:1}body{background:unset !important;background-position: bottom right !important;background-repeat: no-repeat!important;background-image: url('./assets/img/jordan-roe.png') !important}"));
            document.getElementsByTagName("head")[0].appendChild(styleElement);
            document.body.style.backgroundImage = "url(./assets/img/jordan-roe.png)";
            window.setTimeout((_) => styleElement.remove(), 4010);
        }

        /// <summary>
        /// Builds one lazily created, height-clipped element per highlight, so the HTML is only
        /// made when the info tooltip is opened. A highlight from the first label field is skipped;
        /// one from a later label field is kept only if some earlier label field has a value.
        /// Example: fields [Name, Subject]; a Subject highlight is dropped when Name is empty.
        /// Highlights from other fields are always kept.
        /// </summary>
        private static List<Lazy<HTMLElement>> GetHighlightedDocuments(SearchHit searchHit, string title, ReadOnlyArray<string> labelFields, int maxContentHeight)
        {
            List<Lazy<HTMLElement>> innerDocuments = new();
            if (searchHit.Highlights?.Length > 0)
            {
                // Maps each label field to its position; ToDictionary throws if the same field
                // appears twice.
                var fieldsAreas = labelFields
                    .Select((field, index) => (field, index))
                    .ToDictionary(fieldAndIndex => fieldAndIndex.field, fieldAndIndex => fieldAndIndex.index);
                // now detect fields in search hit, and use fieldAreas to determine its correct sortOrder, and group into cards
                for (int i = 0; i < searchHit.Highlights.Length; i++)
                {
                    var highlight = searchHit.Highlights[i];
                    var toHighlight = highlight.Highlight;
                    if (fieldsAreas.TryGetValue(highlight.Source, out var sortOrder))
                    {
                        if (sortOrder == 0)
                        {  // Is the title source, ignore as we already know the title
                            continue;
                        }
                        // See if any label field has a value, and only then capture it
                        var anyNonEmptyLabel = false;
                        for (int j = 0; j < sortOrder; j++)
                        {
                            try
                            {
                                if (!string.IsNullOrEmpty(searchHit.Node.GetString(labelFields[j])))
                                {
                                    anyNonEmptyLabel = true;
                                    break;
                                }
                            }
                            catch
                            {
                                // ignore any non-compliant nodes, only node.name is valid
                            }
                        }
                        if (!anyNonEmptyLabel)
                        {
                            continue;
                        }
                    }
                    innerDocuments.Add(new Lazy<HTMLElement>(() =>
                    {
                        var content = UI.DIV(HighlightToHTML(toHighlight, small: true));
                        content.style.maxHeight = $"{maxContentHeight}px";
                        content.style.overflow = "hidden";
                        return content;
                    }));
                }
            }
            return innerDocuments;
        }

        /// <summary>
        /// The value is inserted as markup rather than as text, so tags inside it are rendered.
        /// </summary>
        private static HTMLElement HighlightToHTML(string value, bool small)
        {
            return UI.Span(UI._(small ? "tss-fontsize-small" : ""), UI.Raw(value, false));
        }
        private static void RaiseOnFacets(SearchRequest sr, int count, SearchStats stats)
        {
            try
            {
                onFacets?.Invoke(null, (sr, count, stats));
            }
            catch (Exception e)
            {
                console.log(e);
            }
        }
        /// <summary>
        /// The container starts empty and the public component is built on it here, once, so its
        /// reference never changes.
        /// </summary>
        private SearchRenderer() { _noResultsMessage = null; _resultsContainer = new(UI.Empty()); ResultsContainer = UI.Defer(_resultsContainer, rc => rc.AsTask()); }
        private event Action<SearchRequest> _onFacetsChanged;

        /// <summary>
        /// One element is shown on its own; an empty array throws in First. With two or more,
        /// arrows step through them, clamped at both ends, and each arrow's "show" class is removed
        /// at its end. Example: with 3 contents, two clicks right reach index 2 and hide the right
        /// arrow. Each element is created the first time it is shown.
        /// </summary>
        private static HTMLDivElement CreateCarousel(Lazy<HTMLElement>[] contents)
        {
            HTMLDivElement carousel;
            if (contents.Length < 2)
            {
                var element = contents.First().Value;
                carousel = UI.DIV(element);
            }
            else
            {

                var rightArrow = UI.I(UI._("fal fa-angle-right fa-2x text-muted fade show"));
                rightArrow.style.verticalAlign = "middle";
                var leftArrow = UI.I(UI._("fal fa-angle-left fa-2x text-muted fade"));
                leftArrow.style.verticalAlign = "middle";

                var right = UI.DIV(rightArrow);
                var left = UI.DIV(leftArrow);
                var middle = UI.DIV(contents.First().Value);

                middle.style.width = "calc(100% - 4rem)";
                right.style.width = "2rem";
                right.style.textAlign = "right";
                left.style.width = "2rem";
                left.style.textAlign = "left";
                var current = 0;
                right.onclick = (e) => {
                    current = Math.Min(current + 1, contents.Length - 1);
                    middle.replaceChild(contents[current].Value, middle.firstChild);
                    if (current == contents.Length - 1)
                    {
                        rightArrow.classList.remove("show");
                    }
                    else
                    {
                        rightArrow.classList.add("show");
                    }
                    leftArrow.classList.add("show");
                };
                left.onclick = (e) => {
                    current = Math.Max(current - 1, 0);
                    middle.replaceChild(contents[current].Value, middle.firstChild);
                    if (current == 0)
                    {
                        leftArrow.classList.remove("show");
                    }
                    else
                    {
                        leftArrow.classList.add("show");
                    }
                    rightArrow.classList.add("show");
                };
                carousel = UI.Div(UI._("d-flex"), left, middle, right);
                carousel.style.position = "relative";
            }

            return carousel;
        }

        internal static void CreateGradientOverlay(HTMLElement container) => CreateGradientOverlay(container, 100);

        /// <summary>
        /// After mounting, a container taller than maxHeightPx gets the masking class and is capped
        /// at that height. Example: a 240 px body with a limit of 100 is capped at 100. A limit of
        /// zero or below does nothing.
        /// </summary>
        internal static void CreateGradientOverlay(HTMLElement container, int maxHeightPx)
        {
            if (maxHeightPx > 0)
            {
                DomObserver.WhenMounted(container, () =>
                                     {
                                         var containerHeight = container.getBoundingClientRect().As<DOMRect>().height;
                                         if (containerHeight > maxHeightPx)
                                         {
                                             container.classList.add("card-masked");
                                             container.style.maxHeight = $"{maxHeightPx}px";
                                         }
                                     }
                        );
            }
        }

        /// <summary>
        /// This needs to wait until the component is mounted, but it is fire-and-forget, so it
        /// returns the same component directly - the highlight will happen once the component
        /// is ready.
        /// </summary>
        /// <param name="component"></param>
        /// <param name="highlighter"></param>
        /// <returns></returns>
        public static IComponent HighlightComponent(IComponent component, RegExp highlighter)
        {
            // A null component or pattern is returned unchanged. Otherwise the highlighting runs
            // in the animation frame after the element is mounted, and the same component is
            // returned at once.
            if (component is null || highlighter is null) return component;
            var e = component.Render();
            DomObserver.WhenMounted(e, () => window.requestAnimationFrame(_ => {
                RecursiveHighlight(e, highlighter);
            }));
            return component;
        }

        /// <summary>
        /// Walks the element tree and replaces each text node that matches with a span holding
        /// highlighted parts. An element with no child nodes has its text replaced in place.
        /// replaceChild keeps the child count the same, so the index loop stays valid while nodes
        /// are swapped.
        /// </summary>
        public static void RecursiveHighlight(HTMLElement baseElement, RegExp highlighter)
        {
            if (baseElement.childNodes.length > 0)
            {   // Inner content
                for (int i = 0; i < baseElement.childNodes.length; i++)
                {
                    var childNode = baseElement.childNodes[i].As<Element>();
                    // Text nodes are recognised by their "#text" node name; every other child node
                    // is walked recursively.
                    if (childNode.nodeName == "#text")
                    {
                        if (highlighter.test(childNode.textContent))
                        {
                            var text = childNode.textContent;
                            childNode.textContent = "";
                            var span = CreateHighlightedSpan(text, highlighter);
                            baseElement.replaceChild(span, childNode);
                            continue;
                        }
                    }
                    else
                    {
                        RecursiveHighlight(childNode.As<HTMLElement>(), highlighter);
                    }
                }
            }
            else
            {
                if (highlighter.test(baseElement.textContent))
                {
                    var text = baseElement.textContent;
                    baseElement.textContent = "";

                    baseElement.appendChild(CreateHighlightedSpan(text, highlighter));
                }

            }
        }

        /// <summary>
        /// Splits the text with the pattern; JavaScript's split includes captured groups in its
        /// output, so with one capturing group odd indexes are matches and even indexes the text
        /// between them. Example: "the budget plan" gives ["the ", "budget", " plan"], and "budget"
        /// is wrapped in a highlighted span. Empty parts are skipped without breaking the
        /// alternation, since parity comes from the index.
        /// </summary>
        private static HTMLSpanElement CreateHighlightedSpan(string text, RegExp highlighter)
        {
            var span = UI.Span(UI._());
            var parts = Script.Write<string[]>("{0}.split({1})", text, highlighter);
            for (int i = 0; i < parts.Length; i++)
            {
                var part = parts[i];
                if (string.IsNullOrEmpty(part)) continue;
                if (i % 2 == 0)
                {
                    span.appendChild(document.createTextNode(part));
                }
                else
                {
                    span.appendChild(UI.Span(UI._("highlighted", text: part)));
                }
            }
            return span;
        }

        /// <summary>
        /// Static, so a click or context menu on any hit cancels one still pending from any other
        /// hit within its 50 ms delay.
        /// </summary>
        private static double _renderedEventTimeout = 0;
        private const string _roll = "do a barrel roll";

        /// <summary>
        /// Builds one result row: a per-type branch picks the title, subtitle, image, icon or emoji
        /// and an optional body; the row is then assembled with a source badge, pin star, flags
        /// holder and an info tooltip of highlights. The result is wrapped in a
        /// RenderedSearchResult, and when a list is given it is appended and gets its mouse and
        /// keyboard events.
        /// </summary>
        public static RenderedSearchResult RenderOneSearchHit(
            SearchRenderer owner,
            SearchHit searchHit,
            List<RenderedSearchResult> allSearchHitsRenderedSoFar,
            Action<Node, CardContent> customizeCard = null,
            RegExp highlightPattern = null,
            int maxContentHeight = -1,
            UID128 searchQueryUID = null,
            bool isFolderRenderer = false,
            bool selectionEnabled = false)
        {
            // A negative height means "use the default": 160 px for file entries that keep their
            // body and for every clipboard entry (&& binds tighter than ||), otherwise 100 px.
            if (maxContentHeight < 0)
            {
                if (searchHit.Node.Type == "_FileEntry" && _FileEntryRenderer.ShouldKeepBodyInResults(searchHit.Node)
                    || searchHit.Node.Type == "_ClipboardEntry")
                {
                    maxContentHeight = 160;
                }
                else
                {
                    maxContentHeight = 100;
                }
            }
            // Observable so helpers that resolve an image later can update it; the image branch
            // below follows its changes. Some types set it to null and set an icon instead.
            SettableObservable<string> image = new("");
            int iconSizeExtension = 0;

            string icon = null;
            string emojiAsUnicode = null;
            string color = null;
            string hoverText = T.t("Enter to open");
            IComponent innerComponent;
            TextBlock secondaryText = null;
            Raw innerDocument = null;
            var node = searchHit.Node;
            var nodeRenderer = NodeRenderer.GetFor(node.Type);
            var card = nodeRenderer.CompactView(node);
            var title = Labels.Get(searchHit.Node, nodeRenderer.LabelField);
            var labelFields = nodeRenderer.GetLabelFields();
            // Only when true can the info button with highlights appear. Non-file types set it in
            // the default branch; for files, GetExtensionImg decides.
            var useImage = false;
            var enter = new Action(() =>
            {
                card.Header.OnClick();
            });

            // Do any customization from the client
            customizeCard?.Invoke(searchHit.Node, card);

            switch (node.Type)
            {
                #region Generated Result Renderers
                case "_CalendarEvent":
                    {
                        // Attendees are read from the search hit, not from the node.
                        var atts = Script.Get<ReadOnlyArray<CalendarEventAttendee>>(searchHit, "Attendees");
                        var date1 = node.GetTime("Start");
                        innerComponent = UI.TextBlock(title).SemiBold().Ellipsis();
                        // Shows the start time, with the attendee count added when there are more
                        // than two, e.g. 5 attendees gives the time followed by "• 5 attendees".
                        secondaryText = UI.TextBlock(atts.Length > 2 ? $"{date1.Humanize()} • {atts.Length} attendees" : date1.Humanize()).PL(8).Ellipsis();
                        image.Value = "./assets/img/icons/calendar.svg";
                        HighlightComponent(innerComponent, highlightPattern);
                    }
                    break;
                case "_Contact":
                    var cont = node;
                    image.Value = _UserRenderer.GetUserPhotoUrl(cont.UID);
                    var name = Labels.Get(cont, _ContactRenderer.LabelFieldStatic);
                    var secnd = cont.GetString("Email");
                    // A label containing both "@" and "." already looks like an address, so the
                    // email subtitle is left empty rather than repeating it.
                    if (name.Contains("@") && name.Contains("."))
                    {
                        secnd = "";
                    }
                    innerComponent = UI.TextBlock(name).SemiBold().Ellipsis();
                    secondaryText = UI.TextBlock(secnd).PL(8).Ellipsis();
                    HighlightComponent(innerComponent, highlightPattern);
                    break;
                case "_Message":
                    var cont1 = node;
                    // Starts with the generic no-photo image and switches to the author's photo
                    // when the node has an Author.
                    image.Value = REQ.New("users", "user", "no-photo").GetURL();
                    if (cont1.HasOwnProperty("Author"))
                    {
                        var autor = cont1.GetUID128("Author");
                        image.Value = _UserRenderer.GetUserPhotoUrl(autor);
                    }


                    innerComponent = card.Body;
                    HighlightComponent(innerComponent, highlightPattern);
                    break;
                case "_ClipboardEntry":
                    image.Value = "./assets/img/icons/clipboard.svg";

                    innerComponent = UI.TextBlock(node.Timestamp.Humanize()).PL(8).Ellipsis();
                    innerDocument = UI.Raw().WS();
                    var HTMLdiv = card.Body.Render();
                    HTMLdiv.style.overflow = "hidden";
                    HTMLdiv.style.paddingLeft = "20px";
                    HTMLdiv.classList.add("search-hit-body");
                    HTMLdiv.style.maxHeight = $"{maxContentHeight}px";
                    CreateGradientOverlay(HTMLdiv, maxHeightPx: maxContentHeight);
                    card.Body = UI.Raw(HTMLdiv);
                    HighlightComponent(card.Body, highlightPattern);
                    innerDocument.Content(card.Body);
                    innerDocument.Class("result-with-body");
                    break;
                case "_Organization":
                    var orgNode = node;
                    var domain = orgNode.GetString("Domain");
                    TextBlock titletb;
                    // Shows the domain first; the company name replaces it when the background
                    // lookup finishes.
                    titletb = UI.TextBlock(domain).SemiBold().Ellipsis();
                    innerComponent = titletb;
                    secondaryText = UI.TextBlock("Organization").PL(8).Ellipsis();
                    async Task AssignCompanyName()
                    {
                        titletb.Text = await _OrganizationRenderer.GetCompanyNameAsync(orgNode);
                    }
                    Task.Run(AssignCompanyName).FireAndForget();

                    image.Value = API.Metadata.GetCompanyLogoUrl(domain);



                    HighlightComponent(innerComponent, highlightPattern);
                    break;
                case "_MessageChannel":
                    var channel = node;

                    var str = _MessageChannelRenderer.GetLabelFromNode(channel);

                    icon = _MessageChannelRenderer.GetIconFromNode(channel);

                    secondaryText = UI.TextBlock(T.t($"from {channel.GetString("Source")}")).PL(8).Ellipsis();


                    // The channel uses an icon, not an image.
                    image = null;
                    innerComponent = UI.TextBlock(str).SemiBold().Ellipsis();
                    HighlightComponent(innerComponent, highlightPattern);

                    break;
                case "_Space":
                    var space = node.UnsafeGetAs<Node>("Related");
                    var sname = space.GetString("DisplayName");
                    icon = space.GetString("Icon");
                    image = null;
                    innerComponent = UI.TextBlock(sname).SemiBold();
                    secondaryText = UI.TextBlock(T.t("Space")).PL(8).Ellipsis();
                    HighlightComponent(innerComponent, highlightPattern);

                    break;
                case "_Link":
                    var link = node;
                    var linkText = Labels.Get(link, _LinkRenderer._labelFieldStatic);
                    image.Value = API.Metadata.GetCompanyLogoUrlSafe(link.GetString("Url"));

                    innerComponent = UI.TextBlock(linkText).SemiBold().Ellipsis();
                    secondaryText = UI.TextBlock(link.GetString("Url")).PL(8).Ellipsis();
                    HighlightComponent(innerComponent, highlightPattern);
                    HighlightComponent(secondaryText, highlightPattern);
                    break;
                case "_Folder":
                    // Shows the folder's parent path as subtitle, with the display name stripped
                    // from its end. Example: "/home/docs/Reports" with display name "Reports"
                    // becomes "/home/docs"; its last slash is at 5, so "/home" and "/docs" (slash
                    // included) go to the TextBlock. Without a slash past position 0, the whole
                    // path is one text.
                    var folderRenderInfo = _FolderRenderer.GetFolderRenderInfo(node);

                    innerComponent = UI.TextBlock(folderRenderInfo.DisplayName).SemiBold().Ellipsis();

                    var folderOnDiskPath = node.GetString("FullPathOnDisk");
                    if (!string.IsNullOrEmpty(folderOnDiskPath) && !isFolderRenderer)
                    {
                        if (folderOnDiskPath.EndsWith(folderRenderInfo.DisplayName))
                        {
                            folderOnDiskPath = folderOnDiskPath[..^folderRenderInfo.DisplayName.Length].TrimEnd('/', '\\');
                        }
                        var lastSlashIndex = folderOnDiskPath.LastIndexOfAny(new[] { '/', '\\' });
                        if (lastSlashIndex > 0)
                        {
                            secondaryText = UI.TextBlock(
                                              folderOnDiskPath[0..lastSlashIndex],
                                              false,
                                              false,
                                              TextSize.Small,
                                              TextWeight.Regular,
                                              folderOnDiskPath[lastSlashIndex..])
                                                .PL(8);
                        }
                        else
                        {
                            secondaryText = UI.TextBlock(folderOnDiskPath).PL(8).Ellipsis();
                        }
                    }


                    switch (folderRenderInfo.FolderRenderInfoType)
                    {
                        case _FolderRenderer.FolderRenderInfoType.Image:
                            image.Value = folderRenderInfo.Image;
                            break;
                        case _FolderRenderer.FolderRenderInfoType.Icon:
                            icon = folderRenderInfo.Icon;
                            break;
                        case _FolderRenderer.FolderRenderInfoType.EmojiAsUnicode:
                            emojiAsUnicode = folderRenderInfo.EmojiAsUnicode;
                            break;
                        // Any other render type throws.
                        default: throw new ArgumentOutOfRangeException();
                    }


                    HighlightComponent(innerComponent, highlightPattern);
                    HighlightComponent(secondaryText, highlightPattern);

                    break;
                case "_WebPage":
                    // In preview mode, a web page shows its time, featured image and an excerpt of
                    // at most 300 characters; otherwise it shows its URL under the title. Both use
                    // IconUrl, or the company logo for the URL when IconUrl is blank.
                    var openRssPreview = _WebPageRenderer.ShouldOpenRssPreviewInsteadOfNavigateTo(node);
                    var text = Labels.Get(node, _WebPageRenderer._labelFieldStatic);
                    if (!openRssPreview)
                    {
                        if (string.IsNullOrWhiteSpace(node.GetString("IconUrl")))
                        {
                            image.Value = API.Metadata.GetCompanyLogoUrlSafe(node.GetString("Url"));
                        }
                        else
                        {
                            image.Value = node.GetString("IconUrl");
                        }

                        innerComponent = UI.TextBlock(text).SemiBold().Ellipsis();
                        secondaryText = UI.TextBlock(node.GetString("Url")).PL(8).Ellipsis();
                        HighlightComponent(innerComponent, highlightPattern);
                        HighlightComponent(secondaryText, highlightPattern);
                    }
                    else
                    {
                        var excerpt = node.GetString("Excerpt");
                        if (string.IsNullOrWhiteSpace(excerpt)) excerpt = node.GetString("TextContent");
                        if (excerpt is not null && excerpt.Length > 300) excerpt = excerpt[..300];

                        image.Value = string.IsNullOrWhiteSpace(node.GetString("IconUrl")) ? API.Metadata.GetCompanyLogoUrlSafe(node.GetString("Url")) : node.GetString("IconUrl");

                        innerComponent = UI.TextBlock(text).SemiBold().Ellipsis();
                        secondaryText = UI.TextBlock(node.GetTime("Timestamp").Humanize()).PL(8).Ellipsis();
                        var rss = UI.HStack().H(88.px());
                        var addedContentItem = false;
                        var meta = node.GetString("FeaturedImage");
                        if (!string.IsNullOrWhiteSpace(meta))
                        {
                            addedContentItem = true;
                            rss.Add(UI.Image(meta).H(80.px()).P(4).Contain());
                        }
                        if (!string.IsNullOrWhiteSpace(excerpt))
                        {
                            addedContentItem = true;
                            var tb = UI.TextBlock(excerpt).Class("rendered-search-result-subtitle");
                            HighlightComponent(tb, highlightPattern);
                            rss.Add(tb);
                        }

                        // The body row is only created when there was an image or an excerpt to
                        // put in it.
                        if (addedContentItem)
                        {
                            innerDocument = UI.Raw().WS();
                            innerDocument.Content(rss);
                        }
                        HighlightComponent(innerComponent, highlightPattern);
                        HighlightComponent(secondaryText, highlightPattern);
                    }
                    break;
                case "_Issue":
                    var issue = searchHit.Node;
                    var issueText = Labels.Get(issue, _IssueRenderer._labelFieldStatic);
                    image.Value = "./assets/img/icons/issue.svg";

                    innerComponent = UI.TextBlock(issueText).SemiBold().Ellipsis();
                    secondaryText = UI.TextBlock(issue.GetString("Id")).PL(8).Ellipsis();
                    HighlightComponent(innerComponent, highlightPattern);
                    HighlightComponent(secondaryText, highlightPattern);
                    break;
                case "_Abbreviation":
                    var abbreviation = node;
                    image.Value = "./assets/img/icons/letters.svg";
                    innerComponent = UI.TextBlock(abbreviation.GetString("Description")).SemiBold().Ellipsis();
                    secondaryText = UI.TextBlock(T.t($"abbreviated as {string.Join(", ", abbreviation.UnsafeGetAs<ReadOnlyArray<string>>("AbbreviatedAs"))}")).PL(8).Ellipsis();
                    HighlightComponent(innerComponent, highlightPattern);
                    HighlightComponent(secondaryText, highlightPattern);
                    break;
                case "_User":
                    var user = node;
                    image.Value = _UserRenderer.GetUserPhotoUrl(user.UID);
                    var userName = Labels.Get(user, _UserRenderer.LabelFieldStatic);
                    var userEmail = user.GetString("Email");
                    if (userName.Contains("@") && userName.Contains("."))
                    {
                        userEmail = "";
                    }
                    innerComponent = UI.TextBlock(userName).SemiBold().Ellipsis();
                    secondaryText = UI.TextBlock(userEmail).PL(8).Ellipsis();
                    HighlightComponent(innerComponent, highlightPattern);
                    break;
                #endregion
                // Every type without its own case. Icon and color come from the node renderer;
                // file entries get an extension image and drop the icon when it is a web URL, and
                // computer-sourced files show their path. A custom style can override icon and
                // color only while an icon is set; an image style replaces the icon when it
                // returns an image.
                default:
                    icon = nodeRenderer.Icon;
                    color = nodeRenderer.Color;

                    var isWebUrl = true;
                    if (searchHit.Node.Type == "_FileEntry")
                    {
                        iconSizeExtension = 2;
                        var source = searchHit.Node.GetString("Source");
                        (isWebUrl, useImage) = _FileEntryRenderer.GetExtensionImg(_FileEntryRenderer.GetFileType(node), node, image);
                        if (isWebUrl)
                        {
                            icon = null;
                        }

                        if (source == "Computer" && !isFolderRenderer)
                        {
                            var onDiskPath = searchHit.Node.GetString("OriginalName");
                            if (!string.IsNullOrEmpty(onDiskPath))
                            {
                                var lastSlashIndex = onDiskPath.LastIndexOfAny(new[] { '/', '\\' });
                                // The parent path and the file name, without its slash, go to the
                                // TextBlock. With no slash past position 0, the whole path is
                                // shown as one text.
                                secondaryText = lastSlashIndex > 0 ? UI.TextBlock(
                                                                       onDiskPath[0..lastSlashIndex],
                                                                       false,
                                                                       false,
                                                                       TextSize.Small,
                                                                       TextWeight.Regular,
                                                                       onDiskPath[(lastSlashIndex + 1)..])
                                                                           .PL(8)
                                                                   : UI.TextBlock(onDiskPath).PL(8).Ellipsis();
                            }
                        }
                    }
                    else
                    {
                        useImage = true;
                    }

                    if (!string.IsNullOrEmpty(icon))
                    {
                        if (nodeRenderer is INodeCustomStyle nodeStyle)
                        {
                            icon = nodeStyle.GetIcon(node);
                            color = nodeStyle.GetColor(node);
                        }
                    }

                    if (nodeRenderer is INodeImageStyle imageStyle)
                    {
                        image.Value = imageStyle.GetImage(node);
                        if (!string.IsNullOrEmpty(image.Value))
                        {
                            icon = null;
                        }
                    }

                    innerDocument = UI.Raw().WS();
                    innerComponent = card.Header.Merge();
                    // The header's subtitle wins. Otherwise the timestamp is shown unless it falls
                    // exactly on the Unix epoch day, in which case the subtitle is collapsed.
                    if (!string.IsNullOrWhiteSpace(card.Header.Subtitle))
                    {
                        secondaryText = UI.TextBlock(card.Header.Subtitle).PL(8).Ellipsis();
                    }
                    else
                    {
                        if (node.Timestamp.Year != 1970 || node.Timestamp.Month != 1 || node.Timestamp.Day != 1)
                        {
                            secondaryText = UI.TextBlock(node.Timestamp.Humanize()).PL(8).Ellipsis();
                        }
                        else
                        {
                            secondaryText = UI.TextBlock("").Collapse();
                        }
                    }

                    var body = card.Body.Render();
                    body.style.overflow = "hidden";
                    body.classList.add("search-hit-body");
                    // Message-style cards keep their full body; other bodies are clipped to
                    // maxContentHeight with the gradient mask.
                    if (!card.MessageStyle)
                    {
                        body.style.maxHeight = $"{maxContentHeight}px";
                        CreateGradientOverlay(body, maxHeightPx: maxContentHeight);
                    }
                    card.Body = UI.Raw(body);
                    HighlightComponent(card.Body, highlightPattern);
                    HighlightComponent(innerComponent, highlightPattern);

                    card.Header.FromSearchQuery = searchQueryUID;

                    innerDocument.Content(card.Body);
                    innerDocument.Class("result-with-body");
                    break;
            }


            // enter is always assigned above, so every hit is clickable.
            var isClickable = enter is not null;


            RenderedSearchResult rsr = null;

            // Image
            IComponent imageOrIcon;
            // An image is drawn when there is neither an icon nor an emoji; ParseImgUrl splits the
            // value into the URL and an optional background color, which also rounds the corners.
            if (icon == null && emojiAsUnicode == null)
            {
                var (imgUrl, backgroundColor) = searchHit.Node.Type switch
                {
                    _ => ParseImgUrl(image.Value)
                };
                var imageBg = UI.Div(UI._("rendered-search-result-image"));
                imageBg.style.background = "url(" + imgUrl + ") 0px 0px / 32px 32px no-repeat ";
                imageBg.style.backgroundSize = "contain";
                imageBg.style.boxShadow = "unset";
                if (!string.IsNullOrWhiteSpace(backgroundColor))
                {
                    imageBg.style.backgroundColor = backgroundColor;
                    imageBg.style.borderRadius = "4px";
                }
                Raw imageRaw = UI.Raw(imageBg)
                      .W(32).H(32) // Set width and heigth on wrapper for layout purposes
                      .ML(8).MR(12);

                if (iconSizeExtension > 0)
                {
                    imageRaw.Padding(iconSizeExtension.px());
                }
                // Reapplies the background when the image observable changes later, e.g. when a
                // file's extension image resolves after this row was built.
                image.ObserveFutureChanges((src) =>
                {
                    (imgUrl, backgroundColor) = ImageRenderHelpers.ParseImgUrl(src);
                    imageBg.style.background = "url(" + imgUrl + ") 0px 0px / 32px 32px no-repeat";
                    imageBg.style.backgroundSize = "contain";
                    if (!string.IsNullOrWhiteSpace(backgroundColor))
                    {
                        imageBg.style.backgroundColor = backgroundColor;
                        imageBg.style.borderRadius = "4px";
                    }
                });
                imageOrIcon = imageRaw;

                // Image URLs containing "/users/" are user photos and get the "face" class.
                if (image.Value.Contains("/users/"))
                {
                    imageRaw.Class("face");
                }
            }
            else if (emojiAsUnicode == null)
            {
                imageOrIcon =
                    UI.Icon(icon.AppendStyle())
                      .Foreground(color)
                      .Class("rendered-search-result-icon")
                      .W(32)
                      .H(32)
                      .ML(12)
                      .MR(12);
                // Icons with the gradient class also get the 32 px gradient class.
                if (icon.Contains("gradient-icon"))
                {
                    imageOrIcon.Class("gradient-icon-32");
                }
            }
            else
            {
                imageOrIcon = UI.TextBlock(emojiAsUnicode).Large().Class("space-card-emoji");
            }

            // A node with a source gets a wrapper holding its icon, the pin star when pinned and
            // the source image. Without a source image, or without a source, only pinned hits get
            // the wrapper, with the star alone.
            if (node.TryGetSource(out var sourceType))
            {
                var sourceData = Sources.GetSourceDisplay(sourceType, true, true);
                if (!string.IsNullOrEmpty(sourceData.Image))
                {
                    imageOrIcon = UI.Raw(UI.Div(
                        UI._("rendered-search-result-image-with-source"),
                        imageOrIcon.Render(),
                        searchHit.Pinned ? UI.I(UI._("result-pinned fas fi-sr-star")) : null,
                        UI.Image(UI._("result-source-image", src: sourceData.Image))));
                }
                else if (searchHit.Pinned)
                {
                    imageOrIcon = UI.Raw(UI.Div(UI._("rendered-search-result-image-with-source"), imageOrIcon.Render(), UI.I(UI._("result-pinned fas fi-sr-star"))));
                }
            }
            else if (searchHit.Pinned)
            {
                imageOrIcon = UI.Raw(UI.Div(UI._("rendered-search-result-image-with-source"), imageOrIcon.Render(), UI.I(UI._("result-pinned fas fi-sr-star"))));
            }

            var content = UI.HStack().AlignItemsCenter();

            // Message-style cards put the icon at the top and use the card body as the title area;
            // the author's label becomes the icon's tooltip when it arrives.
            if (card.MessageStyle)
            {
                content.Class("rendered-search-result-from-card").Class("rendered-search-result-message");
                content.Add(imageOrIcon.AlignStart());
                content.Add(innerComponent.W(10).Grow(1));

                // Add tooltip for author
                if (node.HasOwnProperty("Author"))
                {
                    var author = node.GetUID128("Author");
                    API.Aggregated.GetNodeLabel(author, _ContactRenderer.LabelFieldStatic, r =>
                    {
                        imageOrIcon.Tooltip(r);
                    }, true);
                }
            }
            else
            {
                content.Class("rendered-search-result-inner");
                if (!card.HideDefaultIcon)
                {
                    content.Add(imageOrIcon);
                }

                // Without a subtitle, the title fills the row; with one, the title keeps its width
                // and the right-aligned subtitle may use at most half of it.
                content.Add(secondaryText == null
                    ? OverflowHidden(innerComponent.Class("rendered-search-result-title")).W(10).Grow(1)
                    : UI.HStack().W(10).Grow(1).AlignItemsCenter().OverflowHidden()
                        .Children(
                            innerComponent.Class("rendered-search-result-title").NoShrink().W(UnitSize.Auto()),
                            secondaryText.Class("rendered-search-result-subtitle").TextRight()
                                .MaxWidth(50.percent())
                        ));
            }



            content.Add(NodeFlags.Holder());
            var resultInfo = UI.Button("").Collapse();
            var innerDocuments = GetHighlightedDocuments(searchHit, title, labelFields, maxContentHeight);
            IComponent parent;
            if (!card.MessageStyle)
            {
                IComponent allContent;
                // The info button sits beside the body only when there is a body and at least one
                // highlight; otherwise the body is used alone.
                if (card.MessageStyle || innerDocument is null || innerDocuments.Any() == false)
                {
                    allContent = innerDocument;
                }
                else
                {
                    allContent = UI.HStack().AlignItemsCenter().Children(resultInfo, innerDocument.Grow(1).W(1)).WS();
                }

                // Rows without a body are just the header row; with a body, the header row sits
                // above it.
                parent = innerDocument is null ? content : UI.VStack().WS().Children(content, allContent).Class("rendered-search-result-from-card");

                // The info button is shown only when there is a body, useImage is true and there
                // are highlights. Its tooltip is built when first needed and limited to 300 px
                // tall.
                if (innerDocument is not null && useImage)
                {
                    if (innerDocuments.Any())
                    {
                        resultInfo
                            .Class("result-info")
                            .SetIcon(UIcons.Info)
                            .Tiny()
                            .NoHover()
                            .NoMargin()
                            .NoPadding();
                        resultInfo.Show();
                        innerDocument.Class("result-with-body-and-info");
                        resultInfo.Tooltip(UI.Defer(() => ((IComponent)UI.VStack()
                                           .WS()
                                           .MaxHeight(300.px()).OverflowHidden()
                                           .Children(innerDocuments
                                                    .Select(d => UI.Raw(d.Value).WS()
                                                                    .PB(8))
                                                ))
                                           .AsTask()).WS());
                    }
                }
            }
            else
            {
                parent = content;
            }


            var result = UI.Class(UI.Class(Mosaik.UI.Wrap(parent), "rendered-search-result")
                        , "result");

            // Grid-capable hits get the in-grid class, matching the grouping done by
            // ReorderIfNeeded.
            if (ShouldShowInGrid(node)) result.Class("in-grid");


            rsr = new(owner, result, innerComponent, imageOrIcon, searchHit, isClickable, true, enter, card.ExtraCommands, owner?._selectionEnabled == true);
            // Gives the card header a reference back to its rendered hit.
            card.Header.RenderedHit = rsr;


            if (allSearchHitsRenderedSoFar is not null)
            {
                // The selection tip is attached only to the first hit added to the list, and only
                // when selection is enabled.
                if (allSearchHitsRenderedSoFar.Count == 0 && imageOrIcon != null && selectionEnabled == true)
                {
                    Tutorial.RegisterTip(UserTips.TipSelectResults, imageOrIcon, TutorialItem.Tooltip(T.t("Select Results"),
                        T.t($"Click here to select a single result, or use {(ElectronBridge.OS == OS.MacOS ? "⌘" : "Ctrl")} (or Shift) + Click to select multiple results directly. ou can also perform various actions, such as dragging to add to a space or your favorites, and right-clicking for more options."), "", null), false);
                }

                // Appended after the per-type work, so list order matches the order of rendering.
                allSearchHitsRenderedSoFar.Add(rsr);
                HookRenderedHitEvents(allSearchHitsRenderedSoFar, rsr, owner._selectionEnabled);
            }

            return rsr;
        }
        /// <summary>
        /// Grid tiles are JPEG, GIF, PNG and WEBP file entries and clipboard entries without text;
        /// everything else is a list row.
        /// </summary>
        private static bool ShouldShowInGrid(Node node)
        {
            if (node.Type == "_FileEntry")
            {
                var type = node.GetString("ContentType").MimeTypeToFileType();
                switch (type)
                {
                    case FilesType.JPEG:
                    case FilesType.GIF:
                    case FilesType.PNG:
                    case FilesType.WEBP:
                        return true;
                }
            }
            else if (node.Type == "_ClipboardEntry")
            {
                if (string.IsNullOrEmpty(node.GetString("TextContent")))
                {
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Wires one rendered hit: click opens it, selection mode routes plain clicks through the
        /// selection hooks, leaving or removal deactivates it, entering with real mouse movement
        /// activates it, the context menu opens its actions, and the row becomes draggable.
        /// </summary>
        private static void HookRenderedHitEvents(List<RenderedSearchResult> allSearchHitsRenderedSoFar, RenderedSearchResult entry, bool selectionEnabled)
        {
            // Shared by the click and context-menu handlers of this hit. Example: after a click at
            // 0 ms, a right click at 300 ms is ignored (under 500) and another click at 2000 ms is
            // ignored (under 2500).
            var lastClicked = 0D;
            var rendered = entry.Render();
            void onClick(MouseEvent e)
            {
                if (Date.now() - lastClicked < 2500) return; // Work around triple clicks
                lastClicked = Date.now();
                UI.StopEvent(e);
                // The open action runs 50 ms later through the shared static timer, so a new click
                // on any hit replaces a pending one.
                window.clearTimeout(_renderedEventTimeout);
                _renderedEventTimeout = window.setTimeout((_) =>
                {
                    entry.OnEnter?.Invoke();
                }, 50);
            }
            // With selection enabled, the click handler is given to the selection hook instead of
            // being attached directly.
            if (selectionEnabled)
            {
                entry.HookSelectionOnIconClick();
                entry.HookSelectionOnShiftOrCtrlClick(onClick);
            }
            else
            {
                rendered.onclick += onClick;
            }

            // Deactivates the hit once its element leaves the page; the removal watch is only set
            // up after mounting.
            DomObserver.WhenMounted(rendered, () =>
            {
                DomObserver.WhenRemoved(rendered, () =>
                {
                    entry.Deactivate();
                });
            });

            rendered.onmouseleave += e =>
            {
                entry.Deactivate();
            };
            rendered.onmouseenter += e =>
            {
                // Filter small movements as when the user is using the keyboard
                var dx = e.pageX - _lastMouseX;
                var dy = e.pageY - _lastMouseY;
                // Reacts only when the pointer moved more than the square root of 50, about 7.07
                // px, since the last recorded position; smaller moves, such as a list scrolling
                // under a still pointer during keyboard use, do not change the active hit.
                if (dx * dx + dy * dy > 50)
                {   // Mouse moved, activate the current item
                    _lastMouseX = e.pageX;
                    _lastMouseY = e.pageY;

                    // Only this hit becomes active; every other hit in the list is marked not
                    // active.
                    foreach (var result in allSearchHitsRenderedSoFar)
                    {
                        var active = result == entry;
                        if (active)
                        {
                            result.IsActive = ActivatedBy.MouseOver;
                            result.Activate(ActivatedBy.MouseOver);
                        }
                        else
                        {
                            result.IsActive = ActivatedBy.NotActive;
                        }
                    }
                }
            };

            rendered.oncontextmenu += e =>
            {

                if (Date.now() - lastClicked < 500) return; // Work around triple clicks
                lastClicked = Date.now();

                UI.StopEvent(e);
                window.clearTimeout(_renderedEventTimeout);
                _renderedEventTimeout = window.setTimeout((_) =>
                {
                    entry.OnTab?.Invoke(ContextMenuSource.Mouse, e);
                }, 50);
            };

            // Drag data is the hit's node, and the owner's results container is passed along.
            RenderedSearchResult.MakeDraggable(rendered, entry.SearchHit.Node, entry.Owner.ResultsContainer);
        }

        private static IComponent OverflowHidden(IComponent component)
        {
            component.Render().style.overflow = "hidden";
            return component;
        }

        /// <summary>
        /// Only valid UID strings are looked up, under "search-rep-" plus the UID in user storage;
        /// true only when a non-empty value is stored.
        /// </summary>
        internal static bool TryUnreplaceText(string uid, out string value)
        {

            if (UID128.IsValid(uid))
            {
                value = UserStorage.Get("search-rep-" + uid);
                return !string.IsNullOrEmpty(value);
            }
            else
            {
                value = null;
                return false;
            }
        }

        /// <summary>
        /// Does nothing unless a render for the node is still alive and mounted. It then loads the
        /// node and its pinned state together and redraws the hit with no highlights; if the node
        /// is no longer found, the row fades and collapses.
        /// </summary>
        public static void MaybeRedraw(UID128 nodeUID)
        {
            if (GlobalRenderedHits.TryGetValue(nodeUID, out var res))
            {
                var resultsEntry = res.Deref();
                if (resultsEntry != null && UI.IsMounted(resultsEntry))
                {
                    Task.Run(async () =>
                    {
                        try
                        {
                            var (node, pinned) = await Tesserae.TaskExtensions.WhenAll(API.Nodes.GetAsync(new UID128((string)nodeUID)), API.Nodes.IsPinned(new UID128((string)nodeUID)));
                            resultsEntry.RedrawFrom(new SearchHit { Pinned = pinned, Node = node, Highlights = Array.Empty<TextAndUID>() }, true);
                        }
                        catch (REQ.NotFoundException)
                        {
                            resultsEntry.FadeThenCollapse();
                        }
                    })
                    .FireAndForget();
                }
            }
        }

        /// <summary>
        /// Requires a prior BeginSearch; the facets renderer, when present, gets the selection
        /// state and a way to clear it.
        /// </summary>
        internal void RefreshSelection()
        {
            var selectState = _searchResultsRenderer.RefreshSelection();
            if (_facetsRenderer != null) _facetsRenderer.RefreshClearSelection(selectState, () => _searchResultsRenderer.ClearSelection());
        }

        /// <summary>
        /// Turns the results container into a file drop zone. During a drag the highlight class is
        /// added only when there is at least one item and every item is a file; the first non-file
        /// item returns early. On drop only file items are collected, and the handler runs when
        /// there is at least one.
        /// </summary>
        public void WithUploadDropArea(Action<List<H5.Core.dom.File>> onFileDrop)
        {
            var resultsContainer = ResultsContainer.Render();

            resultsContainer.ondragover = (e) =>
            {
                UI.StopEvent(e);
                if (!e.dataTransfer.items.Any())
                {
                    return;
                }
                foreach (var item in e.dataTransfer.items)
                {
                    if (item.kind != "file") return;
                }
                resultsContainer.classList.add("tss-dropping");
            };
            resultsContainer.ondragleave = (e) =>
            {
                UI.StopEvent(e);
                resultsContainer.classList.remove("tss-dropping");
            };
            resultsContainer.ondrop = (e) =>
            {
                UI.StopEvent(e);
                resultsContainer.classList.remove("tss-dropping");

                var files = new List<H5.Core.dom.File>();
                foreach (var item in e.dataTransfer.items)
                {
                    if (item.kind != "file") continue;
                    files.Add(item.getAsFile());
                }
                if (files.Any()) onFileDrop(files);
            };
        }

        /// <summary>
        /// A null element keeps the one set before. The menu lists each mode with a positive order
        /// and a label, sorted by that order; clicking runs the matching action. Example: Normal,
        /// Newest, Oldest and Distance have orders 2, 3, 4 and 0, so Distance is dropped and the
        /// menu reads Relevancy, Newest, Oldest.
        /// </summary>
        internal SearchRenderer WithRanking(Button rankingElement, Dictionary<SortModeEnum, Action> rankingModifiers)
        {
            if (rankingElement is not null)
            {
                _rankingElement = rankingElement;
            }

            if (this._rankingElement is not null)
            {
                var toAdd = new List<((int, string, string, SortModeEnum), Button)>();
                _rankingModifiers = rankingModifiers;
                var vStack = UI.VStack().AlignItemsCenter();
                bool any = false;
                foreach (var mod in rankingModifiers.Keys.Select(k => GetTextAndIconFor(k)).Where(m => m.Item1 > 0).OrderBy(m => m.Item1))
                {
                    if (!string.IsNullOrWhiteSpace(mod.Item2))
                    {
                        var btn = UI.Button(mod.Item2).SetIcon(mod.Item3, "").WS().TextLeft();
                        btn.OnClick(rankingModifiers[mod.Item4]);
                        vStack.Add(btn);
                        any = true;
                        toAdd.Add((mod, btn));
                    }
                }

                // The tooltip menu and its tip are only added when at least one mode made it into
                // the menu.
                if (any)
                {
                    _rankingElement.Tooltip(
                        vStack,
                        true,
                        TooltipAnimation.None,
                        TooltipPlacement.Bottom,
                        250,
                        500,
                        true,
                        false,
                        350,
                        false);

                    Tutorial.RegisterTip(UserTips.TipSearchRanking, _rankingElement, TutorialItem.Tooltip(T.t("Prioritized Search Results"), T.t("Re-order search results by relevance, age, or recency depending on what you're looking for."), "", "#bf483f"), false);


                }
            }

            return this;
        }

        /// <summary>
        /// Returns (menu order, label, icon classes, mode). An order of 0 means the mode is left
        /// out of the ranking menu and does not change the ranking icon.
        /// </summary>
        public static (int, string, string, SortModeEnum) GetTextAndIconFor(SortModeEnum modifier)
        {
            return modifier switch
            {
                SortModeEnum.Normal => (2, T.t("Relevancy"), "search-box-font-icon search-box-transparent-icon fi-rr-interactive", modifier),
                SortModeEnum.ByCreationTimeOldestFirst => (4, T.t("Oldest"), "search-box-font-icon search-box-transparent-icon fi-rr-angle-down", modifier),
                SortModeEnum.ByCreationTimeNewestFirst => (3, T.t("Newest"), "search-box-font-icon search-box-transparent-icon fi-rr-angle-up", modifier),
                SortModeEnum.ByInterestLevel => (5, T.t("Most Similar"), "search-box-font-icon search-box-transparent-icon fi-rr-magic-wand", modifier),
                SortModeEnum.ByNodeSimilarity => (1, "Most Similar", "search-box-font-icon search-box-transparent-icon fi-rr-magic-wand", modifier),
                SortModeEnum.Distance => (0, "", "", modifier),
                SortModeEnum.Experiment => (0, "", "", modifier),
                SortModeEnum.NormalButSimilarityFirst => (0, "", "", modifier),
                SortModeEnum.Connectivity => (5, T.t("Connectivity"), "search-box-font-icon search-box-transparent-icon fi-rr-chart-network", modifier),
                _ => (0, "", "", modifier),
            };
        }

        private Button _rankingElement;
        private Dictionary<SortModeEnum, Action> _rankingModifiers;

        internal static IComponent ProButton()
        {
            return UI.Button(T.t("Upgrade and find more"))
                      .Tooltip("Upgrade to Pro to enable search inside all your files, access to GPT4, and more!")
                      .SetIcon(Emoji.GreenHeart)
                      .Primary()
                      .PT(16)
                      .OnClick(() => UpgradeToPro.ShowUpgradeModal(UpgradeToPro.Reason.NoResults).FireAndForget());
        }
        internal static IComponent LearnToSearchLink()
        {
            return UI.Link(DocsLinks.UsingSearch, UI.Button(T.t("Learn how to search in our docs..."))
                                                      .Tiny()
                                                      .SetIcon(UIcons.ArrowUpRightFromSquare)
                                                      .LinkOnHover(), true)
                                                          .OpenInNewTab();
        }
    }

    /// <summary>
    /// Adds two properties to the tuple returned by GetTextAndIconFor; both return its icon classes
    /// (Item3).
    /// </summary>
    public static class SortModeTextAndIconExtensions
    {
        extension((int, string, string, SortModeEnum) textAndIcon)
        {
            /// <summary>The icon classes of SearchRenderer.GetTextAndIconFor's answer.</summary>
            public string Icon => textAndIcon.Item3;
            public string icon => textAndIcon.Item3;
        }
    }
}
