/*
 * Shows paged search hits inside a scrolling page div. Pages are fetched through the fetcher
 * delegate and turned into components by the hit renderer delegate. RenderFirstPageAsync starts
 * the sequence once; each RenderNextPageAsync awaits one page, hands it to RenderResults and
 * counts it. RenderResults either shows the no-results message or appends the hits, then arms
 * LoadMoreDataWhenUserCanSee on the last hit so the next page is requested when that hit comes
 * into view, when forced, or when "Load more" is clicked. Per-page teardown and button delegates
 * are replaced on each page, and Clear resets the page count so a new search can start. The
 * selection helpers find result elements by class and read their hit from the "renderedHit"
 * property and their uid from data-uid.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Mosaik.Schema;
using static TNT.T;
using Tesserae;
using H5;
using static H5.Core.dom;

namespace Mosaik.Helpers
{
    internal sealed class SearchResultsComponent : IComponent
    {
        /// <summary>
        /// Set by RenderFirstPageAsync so a search is fetched once; only Clear sets it back to
        /// false.
        /// </summary>
        private bool _alreadyRendered = false;
        private bool _wrapResults = false;
        private bool _horizontalScroll = false;
        /// <summary>
        /// Number of fetches done, including ones that returned null; zero tells RenderResults to
        /// build the container and tells RenderNextPageAsync to schedule the fade-in.
        /// </summary>
        private int _pagesLoadedSoFar;
        private int _totalResultsCount = 0;
        private string _lastGroupKey = null;
        private int _resultsPerPage = 10;
        /// <summary>
        /// Set only by EnableInvisibleScroll; while null, RenderResults skips the recalculation
        /// after appending a page.
        /// </summary>
        private ScrollBar.Handle _scrollBarHandle = null;
        internal bool AlreadyRenderedFirstPage => _alreadyRendered;
        /// <summary>
        /// Tears down the newest page's watcher (timer, focus listener, button); each new watcher
        /// invokes the previous one before replacing it.
        /// </summary>
        private Action _removeLastScrollWatcher;
        /// <summary>
        /// Null until the first page arms a watcher, so the first fetch shows only the spinner from
        /// GetSpinner.
        /// </summary>
        private Action _showLoadingMessage;
        private Action _removeLoadMoreButton;
        /// <summary>When it answers true, each next page is requested as soon as the previous one is on the page, without waiting for the user to scroll to it.</summary>
        internal Func<bool> OpenAllPages { get; set; }

        /// <summary>
        /// Reads layout on every access, so the value follows the current size of the results div.
        /// </summary>
        public double Width => _resultsDiv.getBoundingClientRect().As<DOMRect>().width;
        private HTMLElement _lastGroupContainer = null;
        /// <summary>
        /// Not readonly because Clear swaps in the token for the next search.
        /// </summary>
        private CancellationToken _cancellationToken;

        /// <summary>
        /// Called as (page number starting at 1, page size, token).
        /// </summary>
        private readonly PageOfResultsFetcher _fetcher;
        private readonly SearchHitRenderer _searchHitRenderer;
        private readonly HTMLElement _noResultsDiv;
        private readonly HTMLElement _resultsDiv;
        private readonly HTMLElement _pageDiv;
        private Func<int, IComponent> _noResultsMessage;
        /// <summary>
        /// RefreshSelection sets this to null once no result carries the selected class.
        /// </summary>
        internal RenderedSearchResult FirstSelected;

        /// <summary>
        /// TotalCount reported by the last rendered page, not the number of hits on screen.
        /// </summary>
        public int Count => _totalResultsCount;

        public HTMLElement Render()
        {
            return _pageDiv;
        }

        /// <summary>
        /// Walks up from the element and returns the component stored on the nearest "results-div"
        /// ancestor; it stops with false on reaching the body or a node without a parent.
        /// </summary>
        internal static bool TryGetParent(HTMLElement resultElement, out SearchResultsComponent searchResultsComponent)
        {
            searchResultsComponent = null;
            for (var parent = resultElement; parent != document.body; parent = parent.parentElement)
            {
                // Checked before the class test, so a results div whose own parent is null is not
                // matched.
                if (parent.parentElement == null)
                {
                    return false;
                }
                if (parent.classList.contains("results-div"))
                {
                    // The constructor stores this back-reference on the results div.
                    searchResultsComponent = parent["componentOwner"].As<SearchResultsComponent>();
                    return true;
                }
            }

            return false;
        }
        /// <summary>
        /// Reads selection state from the DOM rather than from the hits, toggles the container
        /// class to match, and returns whether anything is selected.
        /// </summary>
        internal bool RefreshSelection()
        {
            if (_resultsDiv.querySelector(".result-selected") != null)
            {
                _resultsDiv.classList.add("has-selected-result");
                return true;
            }
            else
            {
                _resultsDiv.classList.remove("has-selected-result");
                FirstSelected = null;
                return false;
            }
        }
        public SearchResultsComponent(
            PageOfResultsFetcher fetcher,
            SearchHitRenderer renderer,
            bool wrapResults,
            bool horizontalScroll,
            bool selectionEnabled,
            int resultsPerPage,
            Func<int, IComponent> noResultsMessage,
            CancellationToken cancellationToken)
        {
            _cancellationToken = cancellationToken;
            // The spinner stays until the first non-empty page clears the results div's children.
            _resultsDiv = UI.Div(UI._("results-div"), GetSpinner());
            _noResultsDiv = UI.Div(UI._("no-results-div"));
            // Lets TryGetParent find this component from any element inside the results.
            _resultsDiv["componentOwner"] = this;
            if (selectionEnabled)
            {
                _resultsDiv.classList.add("multi-select-results");
            }
            _pageDiv = UI.Div(UI._("has-results page-div"), _resultsDiv, _noResultsDiv);
            _pageDiv.style.overflowX = "hidden"; // horizontal scroll should never be enabled on this div, as it messes up the vertical scroll
            _pageDiv.style.overflowY = "auto";
            _pageDiv.style.marginRight = "-15px"; // this is how you get "invisible" scroll, like in Apple OSs...

            // Removal is only watched after mounting; once the page div leaves the DOM, the last
            // watcher's timer, focus listener and button are released.
            DomObserver.WhenMounted(_pageDiv, () =>
            {
                DomObserver.WhenRemoved(_pageDiv, () =>
                {
                    if (_removeLastScrollWatcher != null)
                    {
                        _removeLastScrollWatcher();
                        _removeLastScrollWatcher = null;
                    }
                });
            });

            _fetcher = fetcher;
            _searchHitRenderer = renderer;

            _wrapResults = wrapResults;
            _horizontalScroll = horizontalScroll;
            _resultsPerPage = resultsPerPage;
            _noResultsMessage = noResultsMessage;


            // The grid class is used only for vertical layouts.
            if (!horizontalScroll)
            {
                _pageDiv.classList.add("page-grid");
            }
        }

        /// <summary>
        /// Returns false without fetching if called again before Clear; otherwise it returns the
        /// first page's result, true only when that page had hits.
        /// </summary>
        public Task<bool> RenderFirstPageAsync()
        {
            if (_alreadyRendered)
            {
                return Task.FromResult(false); // results already requested for this search
            }
            // The fade class hides the div until RenderNextPageAsync adds tss-show 100 ms after
            // the first page.
            _resultsDiv.classList.add("tss-fade");
            _alreadyRendered = true;
            DomObserver.WhenRemoved(_resultsDiv, () =>
            {
                if (_removeLastScrollWatcher != null)
                {
                    _removeLastScrollWatcher();
                    _removeLastScrollWatcher = null;
                }
            });

            return RenderNextPageAsync();
        }

        public async Task<bool> RenderNextPageAsync()
        {
            // Pages are 1-based: with zero pages loaded, page 1 is requested.
            var nextPageToLoad = _pagesLoadedSoFar + 1;
            _showLoadingMessage?.Invoke();
            var pageOfResults = await _fetcher(nextPageToLoad, _resultsPerPage, _cancellationToken);
            // The previous page's button is removed after the fetch finishes; RenderResults
            // creates a fresh one for the new page.
            _removeLoadMoreButton?.Invoke();
            if (pageOfResults != null)
            {
                RenderResults(pageOfResults);
            }
            // Checked before the increment below, so only the first page schedules the fade-in.
            if (_pagesLoadedSoFar == 0)
            {
                window.setTimeout(_ =>
                {
                    _resultsDiv.classList.add("tss-show");
                }, 100);
            }

            _pagesLoadedSoFar++;
            // For example, a page with 10 hits gives true, while a null page or an empty Results
            // array gives false.
            return pageOfResults != null && pageOfResults.Results != null && pageOfResults.Results.Length > 0;
        }

        /// <summary>
        /// Takes the token for the next search and resets the counters, so the following
        /// RenderFirstPageAsync fetches page 1 and rebuilds the container.
        /// </summary>
        public void Clear(CancellationToken cancellationToken)
        {
            _cancellationToken = cancellationToken;
            if (_removeLastScrollWatcher != null)
            {
                _removeLastScrollWatcher();
                _removeLastScrollWatcher = null;
            }

            UI.ClearChildren(_resultsDiv);
            _pagesLoadedSoFar = 0;
            _alreadyRendered = false;
            _resultsDiv.classList.add("tss-fade");
            _resultsDiv.classList.remove("tss-show");
        }

        public void ShowNoResults(int proCount)
        {
            // The factory receives ProCount, and the message replaces any earlier one; dropping
            // "has-results" switches the page div's styling to the empty state.
            var noResultsMessage = UI.SetStyle(_noResultsMessage(proCount).Render(), s => s.userSelect = "none");
            UI.ClearChildren(_noResultsDiv);
            _noResultsDiv.appendChild(noResultsMessage);
            _pageDiv.classList.remove("has-results");
        }

        private void RenderResults(SearchHitsPage pageOfResults)
        {
            _totalResultsCount = pageOfResults.TotalCount;

            // Null entries are dropped, and a missing Results array becomes an empty one.
            var resultsToRender = (pageOfResults?.Results == null ? new SearchHit[0] : pageOfResults.Results.Where(r => r != null)).ToArray();
            if (!resultsToRender.Any())
            {
                // An empty later page leaves the hits already shown and the no-results area as
                // they are.
                if (_pagesLoadedSoFar == 0)
                {
                    ShowNoResults(pageOfResults.ProCount);
                }
                return;
            }

            UI.ClearChildren(_noResultsDiv);

            _pageDiv.classList.add("has-results");

            // Compares the raw length, null entries included, with TotalCount: 10 hits with
            // TotalCount 10 gives true (no button, no watcher), while 10 of 25 gives false.
            var isAllResults = pageOfResults.Results.Length == pageOfResults.TotalCount;
            HTMLElement pageChildContainer;
            // The first page replaces the spinner and picks the container: wrapping wins over
            // horizontal, and otherwise a scroll-loading container is created.
            if (_pagesLoadedSoFar == 0)
            {
                UI.ClearChildren(_resultsDiv);
                if (_wrapResults)
                {
                    _resultsDiv.classList.add("wrap-results");
                    pageChildContainer = _resultsDiv;
                }
                else if (_horizontalScroll)
                {
                    _resultsDiv.classList.add("horizontal-results");
                    pageChildContainer = _resultsDiv;
                }
                else
                {
                    pageChildContainer = UI.Div(UI._("scroll-loading-container w-100 h-100"));
                    _resultsDiv.appendChild(pageChildContainer);
                }
            }
            else
            {
                if (_wrapResults || _horizontalScroll)
                {
                    pageChildContainer = _resultsDiv;
                }
                else
                {
                    // The first page created this container in the vertical non-wrapping layout. Later
                    // pages append into it so all results stay inside one scroll container.
                    pageChildContainer = (HTMLElement)_resultsDiv.querySelector(".scroll-loading-container");
                }
            }

            // Starts at the container, so if the renderer yields nothing the container itself is
            // watched.
            var lastResultElement = pageChildContainer;
            // The page index passed is zero-based because the counter is incremented only after
            // rendering.
            foreach (var result in _searchHitRenderer(resultsToRender, _pagesLoadedSoFar, _totalResultsCount))
            {
                var renderedElement = result.Render();
                pageChildContainer.appendChild(renderedElement);
                lastResultElement = renderedElement;
            }

            var loadMoreButtonText = t("Load more");
            Button loadMoreButton;
            if (isAllResults)
            {
                loadMoreButton = UI.Button("").Collapse().Class("load-more-results");
            }
            else
            {
                // Starts collapsed and appears after 3 seconds if still mounted, so quick
                // automatic loading usually removes it before it is seen.
                loadMoreButton = UI.Button(loadMoreButtonText).WS().Tiny().Collapse().PT(16).PB(48).Class("load-more-results").AlignCenter();
                window.setTimeout(_ =>
                {
                    if (UI.IsMounted(loadMoreButton))
                    {
                        loadMoreButton.Show();
                    }
                }, 3000);
                pageChildContainer.appendChild(loadMoreButton.Render());
            }

            // Added content changes the scroll extent, so the invisible scrollbar must be measured
            // again.
            _scrollBarHandle?.Recalculate();

            if (!isAllResults)
            {
                LoadMoreDataWhenUserCanSee(lastResultElement, loadMoreButton);
            }
        }

        // This is the function that is backing 'infinite scroll'. If the last result is not
        // visible to the user it won't request any more. If the user can see that element
        // then it'll be triggered to request the next page.
        private void LoadMoreDataWhenUserCanSee(HTMLElement target, Button loadMoreButton)
        {
            // Shared by every trigger: each new trigger cancels the pending one, so bursts of
            // observer or focus events lead to one check 250 ms later.
            double timerID = 0;
            void InitiateRequestForDataIfTargetVisible(IntersectionObserverEntry[] entries, IntersectionObserver obs)
            {
                if (entries.Any(e => e.isIntersecting))
                {
                    clearTimeout(timerID);
                    timerID = setTimeout(_ => InitiateRequestForDataIfTargetIsStillVisible(), 250);
                }
            }

            // At most one request per watcher; the next page arms a new watcher with its own flag.
            var haveInitiatedDataRequestForCurrentView = false;
            EventListener eventListener = null;
            eventListener = new EventListener(ev =>
            {
                clearTimeout(timerID);
                timerID = setTimeout(_ => InitiateRequestForDataIfTargetIsStillVisible(), 250);
            });
            // The rootMargin extends the viewport 100px above its top edge, but the delayed check
            // still uses the exact viewport.
            var observer = new IntersectionObserver(InitiateRequestForDataIfTargetVisible, new IntersectionObserverInit() { rootMargin = "100px 0px 0px 0px" });
            observer.observe(target);
            // Regaining focus triggers a check again, since a check made while the document was
            // hidden sent no request.
            window.addEventListener("focus", eventListener);

            // One check 500 ms after mounting loads the next page when a short page already shows
            // its last hit without scrolling; the observer is dropped once the target leaves the
            // DOM.
            DomObserver.WhenMounted(target, () =>
            {
                clearTimeout(timerID);
                timerID = setTimeout(_ =>
                {
                    InitiateRequestForDataIfTargetIsStillVisible();
                }, 500);

                DomObserver.WhenRemoved(target, () => observer.disconnect());
            });
            _removeLastScrollWatcher?.Invoke();
            _removeLastScrollWatcher = () =>
            {
                clearTimeout(timerID);
                window.removeEventListener("focus", eventListener);
                loadMoreButton.Render().remove();
            };
            // A click forces the request past the visibility test, but it still runs only once and
            // only while the target is mounted.
            loadMoreButton.OnClick(() =>
            {
                clearTimeout(timerID);
                loadMoreButton.FadeThenCollapse();
                InitiateRequestForDataIfTargetIsStillVisible(true);
            });

            // Replaced on each page, so RenderNextPageAsync always works on the newest button.
            _showLoadingMessage = () => loadMoreButton.ReplaceContent(UI.Spinner("")).Show();
            _removeLoadMoreButton = () => loadMoreButton.Render().remove();

            void InitiateRequestForDataIfTargetIsStillVisible(bool force = false)
            {
                // Once the target is gone, for example after Clear emptied the results, the
                // watcher stops listening and drops the button instead of fetching.
                if (!UI.IsMounted(target))
                {
                    clearTimeout(timerID);
                    if (eventListener != null)
                    {
                        window.removeEventListener("focus", eventListener);
                    }

                    _removeLoadMoreButton();
                    return;
                }

                force |= OpenAllPages?.Invoke() == true; // a renderer that opens all pages forces each next page
                // Without force, the target must overlap the viewport and the tab must be visible.
                if (!haveInitiatedDataRequestForCurrentView && (force || (IsPartiallyInViewPort(target) && !document.hidden)))
                {
                    haveInitiatedDataRequestForCurrentView = true;
                    RenderNextPageAsync().FireAndForget();
                }
            }
        }

        /// <summary>
        /// True when any part of the element overlaps the viewport. For example, a rect with top
        /// 900 in an 800px-high window gives false. A zero inner size falls back to the document
        /// element's client size.
        /// </summary>
        private static bool IsPartiallyInViewPort(HTMLElement source)
        {
            var rect = source.getBoundingClientRect();

            return Script.Write<bool>(
                "({0}.bottom > 0) && ({0}.right > 0) && ({0}.left < (window.innerWidth || document.documentElement.clientWidth)) && ({0}.top < (window.innerHeight || document.documentElement.clientHeight))",
                rect);
        }

        public void EnableInvisibleScroll(bool horizontal)
        {
            // Keeps the handle so RenderResults can call Recalculate after each page.
            _scrollBarHandle = ScrollBar.EnableInvisibleScroll(_resultsDiv, horizontal);
        }

        /// <summary>
        /// Normalises a response whose Results is null to null, so callers only need one null
        /// check.
        /// </summary>
        private async Task<SearchHitsPage> Fetch(int pageToLoad)
        {
            var response = await _fetcher(pageToLoad, _resultsPerPage, _cancellationToken);
            if (response?.Results == null)
                return null;

            return response;
        }

        /// <summary>
        /// Builds a faded spinner. After 500 ms it shows the spinner, adds tss-show to the results
        /// div and, if mounted, sizes the spinner to the height of the element hosting the page
        /// div.
        /// </summary>
        private HTMLElement GetSpinner()
        {
            var spinnerStack = UI.HStack()
                .S()
                .AlignItemsCenter()
                .JustifyContent(ItemJustify.Center)
                .Children(UI.Spinner("").Large().PT(32).PB(32))
                .Fade()
                .Class("search-results-spinner");

            window.setTimeout(_ =>
            {
                _resultsDiv.classList.add("tss-show");
                spinnerStack.Show();
                if (UI.IsMounted(_resultsDiv))
                {
                    // The results div's parent is the page div, so this measures whatever element
                    // the page div is mounted in.
                    var pageDivRect = _resultsDiv.parentElement.parentElement.getBoundingClientRect().As<DOMRect>();
                    spinnerStack.Height(pageDivRect.height.px());
                }
            }, 500);
            return spinnerStack.Render();
        }

        /// <summary>
        /// Selects the inclusive run between the two hits in DOM order and deselects every other
        /// hit; with anchors at 2 and 5, indices 2 to 5 end up selected.
        /// </summary>
        internal void SelectEverythingBetween(RenderedSearchResult justSelected, RenderedSearchResult lastSelected)
        {
            GetElementsIndex(justSelected, lastSelected, out var from, out var to, out var elements);

            for (var i = 0; i < elements.Length; i++)
            {
                elements[i]["renderedHit"].As<RenderedSearchResult>().IsSelected = i >= from && !(i > to);
            }
        }

        internal void ClearSelection()
        {
            // Works from the DOM, so hits on every loaded page are cleared.
            var renderedResults = _resultsDiv.querySelectorAll(".rendered-search-result").Select(n => n.As<HTMLElement>()).ToArray();

            for (var i = 0; i < renderedResults.Length; i++)
            {
                renderedResults[i]["renderedHit"].As<RenderedSearchResult>().IsSelected = false;
            }
        }

        /// <summary>
        /// Lazy: the DOM is queried only when the sequence is enumerated, and elements without a
        /// hit are skipped.
        /// </summary>
        internal IEnumerable<RenderedSearchResult> GetSelected()
        {
            var elements = _resultsDiv.querySelectorAll(".rendered-search-result").Select(n => n.As<HTMLElement>()).ToArray();

            foreach (var element in elements)
            {
                var hit = element["renderedHit"].As<RenderedSearchResult>();
                if (hit != null && hit.IsSelected)
                {
                    yield return hit;
                }
            }
        }
        /// <summary>
        /// Finds the DOM indices of both hits by matching data-uid against each node UID; an uid
        /// that is not found leaves its index at 0.
        /// </summary>
        private void GetElementsIndex(RenderedSearchResult justSelected, RenderedSearchResult lastSelected, out int from, out int to, out HTMLElement[] elements)
        {
            var justSelectedUID = justSelected.SearchHit.Node.UID.ToString();
            var lastSelectedUID = lastSelected.SearchHit.Node.UID.ToString();
            int i = 0, // counts elements
                found = 0; // counts the 2x uids we need

            from = 0;
            to = 0;
            elements = _resultsDiv.querySelectorAll(".rendered-search-result").Select(n => n.As<HTMLElement>()).ToArray();
            foreach (var element in elements)
            {
                var uid = element.dataset["uid"].As<string>();
                if (uid == justSelectedUID)
                {
                    to = i;
                    found++;
                }
                else if (uid == lastSelectedUID)
                {
                    from = i;
                    found++;
                }

                // Stops scanning once both indices are known.
                if (found == 2)
                {
                    break;
                }
                i++;
            }

            // Orders the pair so the range works in either click direction; last at 7 and just at
            // 3 gives from 3, to 7.
            if (from > to)
            {
                var swap = from;
                from = to;
                to = swap;
            }
        }
        /// <summary>
        /// Gets the filtered hits of one page, its zero-based index and the total count, and yields
        /// one component per rendered item.
        /// </summary>
        internal delegate IEnumerable<IComponent> SearchHitRenderer(SearchHit[] results, int pageIndex, int totalCount);
    }
}
