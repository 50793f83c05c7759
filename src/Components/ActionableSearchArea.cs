/*
 * Wraps either a SearchArea or a SimilarSearchArea and, on first render, hooks its result renderer
 * so each hit can carry registered actions as buttons, a dots menu or context-menu entries. Every
 * hit the renderer sees is remembered by node id until the next search clears them, and the Review
 * button opens a modal FastReview over those remembered hits with the review-capable actions.
 * HideReviewButton is only read on the first Render.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Mosaik.Helpers;
using Mosaik.Schema;
using Tesserae;
using TNT;
using static H5.Core.dom;

namespace Mosaik.Components
{
    using UI = Tesserae.UI;

    /// <summary>
    /// A <see cref="SearchArea"/> (or <see cref="SimilarSearchArea"/>) whose hits carry actions: buttons next to each
    /// hit, entries in the hit's context menu, and a Review button that walks through the current hits one by one.
    /// </summary>
    public class ActionableSearchArea : IComponent
    {
        /// <summary>
        /// Exactly one of the two areas is set, chosen by the constructor; every method branches on
        /// _searchArea being null.
        /// </summary>
        private readonly SearchArea _searchArea;
        private readonly SimilarSearchArea _similarSearchArea;
        private readonly List<(ShowActionOn Where, ReviewAction<ReviewSearchItem> Action)> _actions = new List<(ShowActionOn, ReviewAction<ReviewSearchItem>)>();
        /// <summary>
        /// Filled as hits render and cleared on each search, so Review covers only hits rendered
        /// since the last search.
        /// </summary>
        private readonly Dictionary<UID.UID128, SearchHit> _hits = new Dictionary<UID.UID128, SearchHit>();
        private bool _hideReviewButton;
        private bool _alreadyRendered;

        public ActionableSearchArea(SearchArea searchArea)
        {
            _searchArea = searchArea;
        }

        public ActionableSearchArea(SimilarSearchArea similarSearchArea)
        {
            _similarSearchArea = similarSearchArea;
        }

        public ActionableSearchArea HideReviewButton(bool hide = true)
        {
            _hideReviewButton = hide;
            return this;
        }

        /// <summary>
        /// Actions are read when hits render and when Review opens, so ones added later apply to
        /// hits rendered afterwards.
        /// </summary>
        public ActionableSearchArea RegisterAction(ShowActionOn where, ReviewAction<ReviewSearchItem> action)
        {
            _actions.Add((where, action));
            return this;
        }

        public HTMLElement Render()
        {
            // Hooks are installed once; later calls only return the wrapped area's element, so
            // repeated Render does not stack handlers.
            if (!_alreadyRendered)
            {
                _alreadyRendered = true;
                IComponent review = _hideReviewButton ? null : UI.Button(T.t("Review")).SetIcon(UIcons.Check).OnClick(() => ShowReview());

                if (_searchArea != null)
                {
                    _searchArea.Renderer(sr => sr.WithCustomizedRenderer(AddActions))
                               .OnSearch(_ => _hits.Clear());
                    if (review != null) _searchArea.AppendToHeader(review);
                }
                else
                {
                    _similarSearchArea.Renderer(sr => sr.WithCustomizedRenderer(AddActions))
                                      .OnSearch(_ => _hits.Clear());
                    if (review != null) _similarSearchArea.AppendToHeader(review);
                }
            }
            return _searchArea != null ? _searchArea.Render() : _similarSearchArea.Render();
        }

        private IEnumerable<ReviewAction<ReviewSearchItem>> ActionsOn(params ShowActionOn[] places)
            => _actions.Where(a => places.Contains(a.Where)).Select(a => a.Action);

        private ReplacedResult AddActions(SearchHit hit, RenderedSearchResult rendered)
        {
            // A repeated node id overwrites the earlier hit, so each node is reviewed once.
            _hits[hit.Node.UID] = hit;
            var item = new ReviewSearchItem(hit);

            rendered.SetExtraCommands(ActionsOn(ShowActionOn.SearchHitContextMenu)
                .Select(a => new CommandDefinition(a.Name, a.Key, a.Icon, () => a.AsyncHandler(new[] { item }).FireAndForget()))
                .ToArray());

            // Each button spins until its handler's task completes; context-menu and dots-menu
            // entries fire and forget instead.
            var buttons = ActionsOn(ShowActionOn.NextToSearchHit)
                .Select(a => (IComponent)UI.Button(a.Name).SetIcon(a.Icon, a.Color).Tooltip(a.Description)
                                             .OnClickSpinWhile(async () => await a.AsyncHandler(new[] { item })))
                .ToList();

            // Both menu placements share one dots button, added after the plain buttons.
            var inMenu = ActionsOn(ShowActionOn.NextToSearchHitAsMenu, ShowActionOn.OnlyNextToSearchHitAsMenu).ToArray();
            if (inMenu.Length > 0)
            {
                var more = UI.Button().SetIcon(UIcons.MenuDots);
                more.OnClick(() => UI.ContextMenu().Items(inMenu.Select(a =>
                        UI.ContextMenuItem(a.Name).OnClick(() => a.AsyncHandler(new[] { item }).FireAndForget())).ToArray())
                    .ShowFor(more));
                buttons.Add(more);
            }

            // With no buttons the rendered hit is kept unchanged.
            if (buttons.Count == 0) return new ReplacedResult(rendered);

            // The hit gets a small base width and grows, while the button row never shrinks, so
            // the buttons stay whole beside long hits.
            var wrapped = UI.HStack().WS().AlignItemsCenter().Children(
                UI.Raw(rendered.Render()).W(10).Grow(),
                UI.HStack().NoShrink().PL(8).Children(buttons.ToArray()));
            return new ReplacedResult(wrapped, rendered);
        }

        private void ShowReview()
        {
            var items = _hits.Values.Select(h => new ReviewSearchItem(h)).ToArray();
            if (items.Length == 0)
            {
                UI.Toast().Information(T.t("Nothing to review yet"));
                return;
            }

            var review = new FastReview<ReviewSearchItem>(items);
            // Review offers the review-only actions and all hit placements except
            // OnlyNextToSearchHitAsMenu.
            foreach (var action in ActionsOn(ShowActionOn.OnlyDuringReview, ShowActionOn.NextToSearchHit, ShowActionOn.NextToSearchHitAsMenu, ShowActionOn.SearchHitContextMenu))
                review.RegisterAction(action);

            var modal = UI.Modal(T.t("Review")).W(80.vw()).H(80.vh()).LightDismiss();
            review.OnFinished(() => modal.Hide());
            modal.Content(review.AutoStart()).Show();
        }
    }
}
