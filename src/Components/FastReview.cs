/*
 * Drives a step-by-step review of a queue of items: the user applies one registered action to each
 * item in turn, and the chosen actions are then run in batches. A single status observable decides
 * which screen the deferred root renders: start, reviewing, waiting for confirmation, accepting,
 * or finished. While reviewing, the screen re-renders whenever the pending queue or the completed
 * history changes. Each action removes the current item from the front of the queue and pushes an
 * (item, action) pair onto the front of the history; undo reverses this. Hotkeys are bound inside
 * one named scope, which is cleared and rebuilt on every render so that old bindings do not pile
 * up.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using H5;
using H5.Core;
using static H5.Core.dom;
using static TNT.T;
using Tesserae;
using static Tesserae.UI;


namespace Mosaik.Components
{
    /// <summary>
    /// Generic review component. Items must implement IReviewItem, which supplies the Label shown
    /// in the history and the Render used for the item panel.
    /// </summary>
    public class FastReview<T> : IComponent
        where T : IReviewItem
    {
        /// <summary>
        /// Every hotkey this component binds goes into this scope, so DeleteScope removes all of
        /// them at once before each re-render.
        /// </summary>
        private const string _hotkeysScope = "FastReviewScope";
        /// <summary>
        /// Registered actions, kept in registration order; this order sets the order of the action
        /// buttons.
        /// </summary>
        private readonly List<ReviewAction<T>> _actions;
        /// <summary>
        /// Items not yet reviewed. Index 0 is always the item on screen.
        /// </summary>
        private readonly ObservableList<T> _itemsToReview;
        /// <summary>
        /// History of decisions, newest first, because every action inserts at index 0; index 0 is
        /// therefore the target of undo.
        /// </summary>
        private readonly ObservableList<(T item, ReviewAction<T> action)> _completed;

        /// <summary>
        /// Screen states. Start and Reviewing are set from the UI, WaitingForConfirm when the queue
        /// runs empty, and Accepting and Finished by CompleteReviewAsync.
        /// </summary>
        enum Status
        {
            Start,
            Reviewing,
            WaitingForConfirm,
            Accepting,
            Finished
        }

        /// <summary>
        /// Single source of truth for the current screen; every assignment re-renders through the
        /// deferred root.
        /// </summary>
        private readonly SettableObservable<Status> _status;
        /// <summary>
        /// Element of the item currently shown. Action handlers read it to draw a coloured border
        /// around its parent.
        /// </summary>
        private IComponent _renderedItem = null;
        /// <summary>
        /// Undo for the most recent history entry, or null when the history is empty; the Undo
        /// button re-renders whenever this changes.
        /// </summary>
        private readonly SettableObservable<Action> currentUndoAction = new ();
        private IComponent _startMessage;
        private IComponent _finishedMessage;
        /// <summary>
        /// Root component, re-rendered by RenderInterface each time _status changes.
        /// </summary>
        private readonly IDefer _deffered;
        private IComponent _finalProgress;
        private IComponent _confirmMessage;
        /// <summary>
        /// Handle of the pending window timeout used by Debounce; it is shared by all actions.
        /// </summary>
        private double _debounceAction;
        private Action _onFinished;

        /// <summary>
        /// The items are copied into the queue at construction, so later changes to the source
        /// sequence are not seen.
        /// </summary>
        public FastReview(IEnumerable<T> items)
        {
            _itemsToReview = new(items.ToArray());
            _actions = new List<ReviewAction<T>>();
            _completed = new(Array.Empty<(T item, ReviewAction<T> action)>());
            _status = new(Status.Start);
            // Status starts at Start, so the first render is the start screen unless AutoStart is
            // called.
            _deffered = Defer(_status, RenderInterface).S();
        }
        /// <summary>
        /// Fluent registration. Actions added after the reviewing screen has rendered only appear
        /// once it renders again.
        /// </summary>
        public FastReview<T> RegisterAction(ReviewAction<T> action)
        {
            _actions.Add(action);
            return this;
        }

        public FastReview<T> StartMessage(IComponent message)
        {
            _startMessage = message;
            return this;
        }

        /// <summary>
        /// Skips the start screen, but only if the review has not already left Start.
        /// </summary>
        public FastReview<T> AutoStart()
        {
            
            if (_status.Value == Status.Start)
            {
                _status.Value = Status.Reviewing;
            }
            return this;
        }

        public FastReview<T> ConfirmMessage(IComponent message)
        {
            _confirmMessage = message;
            return this;
        }
        public FastReview<T> FinishedMessage(IComponent message)
        {
            _finishedMessage = message;
            return this;
        }

        /// <summary>
        /// The callback runs each time the finished screen renders, not when the handlers complete.
        /// </summary>
        public FastReview<T> OnFinished(Action onFinished)
        {
            _onFinished = onFinished;
            return this;
        }



        /// <summary>
        /// Clears all hotkeys of the previous screen before building the new one; screens that need
        /// hotkeys set up the scope again themselves.
        /// </summary>
        private Task<IComponent> RenderInterface(Status status)
        {
            Hotkeys.DeleteScope(_hotkeysScope);
            switch (status)
            {
                case Status.Start:
                    return RenderStart().AsTask();
                case Status.Reviewing:
                    return RenderReviewing().AsTask();
                case Status.WaitingForConfirm:
                    return RenderWaitingForConfirm().AsTask();
                case Status.Accepting:
                    return RenderAccepting().AsTask();
                case Status.Finished:
                    return RenderFinished().AsTask();
            }
            // Reached only for a value outside the enum, because every defined status returns
            // above.
            throw new ArgumentOutOfRangeException(nameof(status));
        }

        /// <summary>
        /// Shows the progress panel built by CompleteReviewAsync, which must be assigned before the
        /// status becomes Accepting.
        /// </summary>
        IComponent RenderAccepting() => _finalProgress;


        IComponent RenderFinished()
        {
            // Runs as a side effect of rendering, before the finished message is built.
            _onFinished?.Invoke();
            return UI.Stack()
                .AlignItemsCenter()
                .JustifyContent(ItemJustify.Center)
                .WS()
                .HeightStretch()
                .Children(_finishedMessage ?? UI.TextBlock(t("Finished reviewing")).Primary().MediumPlus().SemiBold().PB(32));
        }

        IComponent RenderStart()
        {
            return UI.Stack()
                .AlignItemsCenter()
                .JustifyContent(ItemJustify.Center)
                .WS()
                .HeightStretch()
                .Children(
                    _startMessage ?? UI.TextBlock(t("Start reviewing")).Primary().MediumPlus().SemiBold().PB(32),
                    UI.Button("Start").SetIcon("fal fa-play").OnClick(() => _status.Value = Status.Reviewing)
                );
        }
        IComponent RenderWaitingForConfirm()
        {
            // Activates the scope so that the undo hotkeys bound by RenderHistory below work on
            // this screen too.
            Hotkeys.DeleteScope(_hotkeysScope);
            Hotkeys.SetScope(_hotkeysScope);
            return UI.Stack()
                       .HeightStretch()
                       .AlignItemsCenter()
                       .JustifyContent(ItemJustify.Center)
                       .WS()
                       .Children(
                           _confirmMessage ?? UI.TextBlock(t("You're almost done!")).Primary().MediumPlus().SemiBold().PB(32),
                           UI.Button(t("Confirm & Submit"))
                              .Success()
                              .SetIcon("fal fa-check")
                              .OnClick(() => CompleteReviewAsync().FireAndForget())
                              .PB(32),
                           RenderHistory(_completed.Value).Grow()
                       );
        }

        /// <summary>
        /// Builds the progress panel, switches to Accepting, then runs each non-skip action's
        /// handler once over all items given that action, one group after another, and finally sets
        /// Finished.
        /// </summary>
        async Task CompleteReviewAsync()
        {
            var skippedCount = 0;
            foreach(var t in _completed)
            {
                var a = t.action;
                // Skipped items are only counted for the message; no handler runs for them.
                if (a is SkipAction<T>) skippedCount++;
            }
            _finalProgress = UI.Stack()
                               .WS()
                               .HeightStretch()
                               .AlignItemsCenter()
                               .JustifyContent(ItemJustify.Center)
                               .Children(
                                   UI.TextBlock(t("Processing results, please wait")).MediumPlus().Primary().SemiBold().P(32),
                                   UI.Var(UI.ProgressIndicator().WS().Indeterminated(), out var progress),
                                   UI.Var(UI.TextBlock("", false, false, TextSize.Small, TextWeight.Regular), out var msg),
                                   UI.TextBlock(t((FormattableString)$"Skipped {skippedCount} items"))
                               );


            // Must follow the assignment of _finalProgress, because rendering Accepting returns
            // that field.
            _status.Value = Status.Accepting;
            var count = 0;
            // Groups are formed by equality of the action instance, so items that got the same
            // action go to its handler in one call.
            foreach (var group in _completed.GroupBy(tia => tia.action))
            {
                if (group.Key is SkipAction<T>) continue;
                var items = group.Select(tia => tia.item).ToArray();
                // Example: 10 completed with 2 skipped and a first group of 5 gives pending 10 - 0
                // - 5 - 2 = 3.
                msg.Text = t((FormattableString)$"Processing {items.Length} items for action {group.Key.Name}, pending {_completed.Count - count - items.Length - skippedCount} items");
                // Handlers are awaited one at a time; if one throws, the rest do not run and the
                // status stays at Accepting.
                await group.Key.AsyncHandler(items);
                count +=items.Length;
                // The percentage excludes skipped items. Example: with the numbers above, after
                // the first group 100 × 5 / 8 = 62.5. If every item was skipped, the loop never
                // reaches this line.
                progress.Progress(100f * count / (_completed.Count - skippedCount));
            }
            _status.Value = Status.Finished;
        }


        internal void ShouldClose(Action onClose)
        {
            // Before reviewing starts there is nothing to lose, so the confirmation dialog is
            // skipped and onClose is called directly.
            if (_status.Value == Status.Start) { onClose?.Invoke(); return; }
            // Ok runs onClose; Cancel passes null and only closes the dialog.
            UI.Dialog(
                  description: UI.TextBlock(t("Close and lose progress?")))
              .OkCancel(onClose, null, b
                  => b.Danger().SetText(t("Stop reviewing")),
                  b => b.SetText(t("Continue")).Success()
              );
        }


        IComponent RenderReviewing()
        {
            // Re-runs whenever the history or the queue changes, so every action and every undo
            // rebuilds the whole reviewing screen.
            return Defer(_completed, _itemsToReview, (history, toReview) =>
                {
                    // Delete then set clears the hotkeys bound by the previous render before
                    // RenderActions and RenderHistory bind them again.
                    Hotkeys.DeleteScope(_hotkeysScope);
                    Hotkeys.SetScope(_hotkeysScope);
                    if (toReview.Count == 0)
                    {
                        // An empty queue moves to the confirmation screen; the "Done" text is only
                        // a placeholder until the root re-renders.
                        _status.Value = Status.WaitingForConfirm;
                        return UI.TextBlock("Done").Primary().SemiBold().PB(16).AsTask<IComponent>();
                    }
                    var item = toReview[0];

                    // Example: 3 reviewed and 7 pending gives total 10, a bar at 30% and the label
                    // [4/10], since the label counts the item on screen.
                    var completedCount = history.Count;
                    var totalCount = toReview.Count + history.Count;
                    var progress = UI.ProgressIndicator().Progress((100f * completedCount) / totalCount);

                    var splitview = UI.SplitView()
                                      .NotResizable()
                                      .LeftIsSmaller(300.px())
                                      .S()
                                      .Left(UI.VStack()
                                              .S()
                                              .Children(
                                                   RenderActions(item,
                                                       UI.Stack()
                                                         .Children(
                                                             UI.TextBlock($"Progress [{completedCount + 1}/{totalCount}]").Primary().TextCenter(),
                                                             progress
                                                         )
                                                   ),
                                                   RenderHistory(history).Grow()
                                               ),
                                          "var(--tss-secondary-background-color)"
                                      )
                                      .Right(
                                          RenderCurrentItem(item),
                                          "var(--tss-secondary-background-color)"
                                      );

                    return splitview.AsTask<IComponent>();
                }
            ).S();
        }


        IComponent RenderHistory(IReadOnlyList<(T item, ReviewAction<T> action)> history)
        {
            // An empty history clears the undo, so the Undo button does nothing.
            if (history.Count == 0)
            {
                currentUndoAction.Value = null;
                return UI.Raw();
            }

            // While reviewing, the history sits in a titled card; on the confirmation screen it is
            // a plain scrolling list.
            if (_status.Value == Status.Reviewing)
            {
                return UI.VStack().P(8).WS().Children(
                    UI.TextBlock(t("History")).Primary().SemiBold().PB(16).TextCenter(),
                    UI.Card(
                        UI.Stack().WS().P(4).Children(
                            history.Select(
                                (hItem, index) =>
                                {
                                    var item = hItem.item;
                                    // Undo puts the item back at the front of the queue so it is
                                    // reviewed next, and sets Reviewing so that undoing from the
                                    // confirmation screen returns to review.
                                    var undo = new Action(() =>
                                    {
                                        // The tuple is removed by value equality of the item and
                                        // action pair.
                                        _completed.Remove(hItem);
                                        _itemsToReview.Insert(0, item);
                                        _status.Value = Status.Reviewing;

                                    });
                                    // Only the newest entry gets the u and Control+z hotkeys and
                                    // becomes the shared undo; older entries can be undone only
                                    // with their own button.
                                    if (index == 0)
                                    {
                                        Hotkeys.Bind("u", new Hotkeys.Option { scope = _hotkeysScope }, (e, h) => undo());
                                        Hotkeys.Bind("Control+z", new Hotkeys.Option { scope = _hotkeysScope }, (e, h) => undo());
                                        currentUndoAction.Value = undo;
                                    }

                                    return UI.Stack()
                                             .Horizontal()
                                             .Children(
                                                  UI.Icon(hItem.action.Icon).Foreground(hItem.action.Color).MinWidth(32.px()),
                                                  UI.TextBlock(item.Label).Small().Wrap().Grow(),
                                                  UI.Button("").Compact()
                                                    .SetIcon("fal fa-undo")
                                                    .Tooltip(t("Undo"))
                                                    .OnClick(undo)
                                                    .ML(UnitSize.Auto())
                                              );
                                }).ToArray()
                        ).InvisibleScroll()
                    ).NoAnimation().MaxHeight(80.percent())
                );
            }
            else
            {
                // Same rows and undo logic as the branch above, including binding the hotkeys for
                // the newest entry.
                return UI.VStack()
                         .Children(history.Select(
                                                (hItem, index) =>
                                                {
                                                    var item = hItem.item;
                                                    var undo = new Action(() =>
                                                    {
                                                        _completed.Remove(hItem);
                                                        _itemsToReview.Insert(0, item);
                                                        _status.Value = Status.Reviewing;

                                                    });
                                                    if (index == 0)
                                                    {
                                                        Hotkeys.Bind("u", new Hotkeys.Option { scope = _hotkeysScope }, (e, h) => undo());
                                                        Hotkeys.Bind("Control+z", new Hotkeys.Option { scope = _hotkeysScope }, (e, h) => undo());
                                                        currentUndoAction.Value = undo;
                                                    }

                                                    return UI.Stack()
                                                             .Horizontal()
                                                             .Children(
                                                                  UI.Icon(hItem.action.Icon).Foreground(hItem.action.Color).MinWidth(32.px()),
                                                                  UI.TextBlock(item.Label).Small().Wrap().Grow(),
                                                                  UI.Button("").Compact()
                                                                    .SetIcon("fal fa-undo")
                                                                    .Tooltip(t("Undo"))
                                                                    .OnClick(undo)
                                                                    .ML(UnitSize.Auto())
                                                              );
                                                }).ToArray()
                                          )
                                  .P(8)
                                  .WS()
                                  .MaxHeight(80.percent())
                                  .InvisibleScroll();
            }
            
        }

        IComponent RenderCurrentItem(T current)
        {
            // Kept in a field so the action handlers can reach the rendered element and border it.
            _renderedItem = current.Render();

            return UI.VStack()
                     .AlignItemsCenter()
                     .WS()
                     .JustifyContent(ItemJustify.Center)
                     .Children(_renderedItem.WS());
        }

        /// <summary>
        /// Builds the action panel for one item: a button and hotkey per action, an optional Skip
        /// all button, an Undo button, and the given progress block.
        /// </summary>
        IComponent RenderActions(T current, IComponent progress)
        {
            // Collects every button made below so FadeOtherButtons can dim all but the chosen one.
            var buttons = new List<IComponent>();

            void FadeOtherButtons(IComponent toKeep)
            {
                foreach (var b in buttons)
                {
                    if (!ReferenceEquals(b, toKeep))
                    {
                        b.Render().classList.add("tss-fade");
                    }
                }
            }

            // A lazy iterator: the buttons, hotkeys and handlers are created only when ToArray
            // enumerates it at the bottom.
            IEnumerable<IComponent> RenderButtons()
            {
                // One flag shared by all actions of this render, so that only one action is
                // accepted for the current item; the next render makes a fresh flag.
                var alreadyAccep = false;
                SkipAction<T> skipAction = null;

                foreach (var actionLocal in _actions)
                {
                    if (actionLocal is SkipAction<T> skip)
                    {
                        // If more than one skip action is registered, the last one is used for
                        // Skip all.
                        skipAction = skip;
                    }

                    var btn = ActionToButton(actionLocal, true);
                    var trigger = new Action(() =>
                    {
                        if (!alreadyAccep)
                        {
                            alreadyAccep = true;
                            // Actions with options open a modal; the item is committed only after
                            // an option is chosen.
                            if (actionLocal is IMultiOptionsAction<T> mo)
                            {
                                var md = Modal(mo.Title)
                                        .LightDismiss()
                                        .Height(mo.EstimateHeight())
                                        .Width(30.vw())
                                        .NoContentPadding();

                                md.Content(mo.RenderOptions(current, new Action(() =>
                                                {
                                                    var render = _renderedItem.Render();
                                                    // For option actions the visual feedback happens
                                                    // here, because preTrigger leaves them out.
                                                    FadeOtherButtons(btn);
                                                    render.parentElement.style.border = "2px solid " + actionLocal.Color;

                                                    md.Hide();
                                                    // Set again after md.Hide(), since the OnHide
                                                    // handler registered below clears the flag when the
                                                    // modal hides.
                                                    alreadyAccep = true;
                                                    Debounce(() =>
                                                    {
                                                        // Debounced like the direct path, so the screen
                                                        // keeps the fade and border for about 300 ms before
                                                        // it re-renders.
                                                        _completed.Insert(0, (current, actionLocal));
                                                        _itemsToReview.Remove(current);
                                                    });
                                                }),
                                                new Action(() =>
                                                {
                                                    md.Hide();
                                                    // Cancelling clears the flag, so another action can
                                                    // be chosen for the same item.
                                                    alreadyAccep = false;
                                                })
                                            )
                                );
                                md.OnHide(m => alreadyAccep = false);

                                md.Show();
                            }
                            else
                            {
                                // Plain actions commit at once: the pair goes to the front of the
                                // history, and removing the item re-renders the screen with the
                                // next item.
                                _completed.Insert(0, (current, actionLocal));
                                _itemsToReview.Remove(current);
                            }
                        }
                    });

                    // Runs without delay on each press, giving visible feedback while the commit
                    // itself waits in the debounce.
                    var preTrigger = new Action(() =>
                    {
                        if (!alreadyAccep && actionLocal is not IMultiOptionsAction<T>)
                        {
                            var render = _renderedItem.Render();
                            FadeOtherButtons(btn);
                            render.parentElement.style.border = "2px solid " + actionLocal.Color;
                        }
                    });
                    // Binds the action's key in the shared scope; the binding lasts until the next
                    // render deletes the scope.
                    Hotkeys.Bind(actionLocal.Key, new Hotkeys.Option { scope = _hotkeysScope }, (e, h) =>
                    {
                        preTrigger();
                        // Because the debounce timer is shared, pressing another action within 300
                        // ms cancels this one, and only the last press commits.
                        Debounce(trigger);
                    });
                    btn.OnClick(() =>
                    {
                        preTrigger();
                        Debounce(trigger);
                    });
                    btn.WS().TextLeft();
                    buttons.Add(btn);
                    yield return btn;
                }

                if (skipAction != null)
                {
                    // Skip all reuses the skip action's look, without the hotkey hint and with its
                    // own text and icon.
                    var skipAllBtn = ActionToButton(skipAction, false).SetText(t("Skip all")).SetIcon("fal fa-fast-forward");
                    var skipAll = new Action(() =>
                    {
                        Dialog(t("Skip all remaining items")).YesNo(
                            () =>
                            {
                                FadeOtherButtons(skipAllBtn);
                                // Every pending item gets the skip action and goes to the front of
                                // the history, so the last queued item ends up newest.
                                foreach (var toReview in _itemsToReview)
                                {
                                    _completed.Insert(0, (toReview, skipAction));
                                }

                                // Emptying the queue makes the reviewing screen move on to
                                // WaitingForConfirm.
                                _itemsToReview.Clear();
                            }, null, b => b.SetIcon("fal fa-fast-forward").SetText(t("Skip all")).Danger(),
                            b => b.SetIcon("fal fa-times").SetText(t("Cancel"))
                        );
                    });

                    skipAllBtn.OnClick(() =>
                    {
                        Debounce(skipAll);
                    });
                    skipAllBtn.WS().TextLeft();
                    buttons.Add(skipAllBtn);
                    yield return skipAllBtn;
                }

                // Re-rendered whenever the current undo changes, so the button always calls the
                // latest undo, or nothing when it is null.
                yield return Defer(currentUndoAction, action => UI.Button(t("Undo [u]")).NoWrap().WS().TextLeft().SetIcon(UIcons.Arrow_turn_left, "", TextSize.Small)
                                                                  .Tooltip(t("Undo the last action"))
                                                                  .AlignCenter()
                                                                  .OnClick(() => action?.Invoke()).AsTask<IComponent>());
            }

            return UI.Stack()
                     .P(8)
                     .WS()
                     .Children(
                          UI.TextBlock(t("Actions")).Primary().SemiBold().PB(16).TextCenter(),
                          UI.Card(
                                UI.Stack()
                                  .WS()
                                  .Children(RenderButtons().ToArray())
                                  .P(4)
                          ).NoAnimation(),
                          progress
                     );
        }

        /// <summary>
        /// With hotkeyTip the key is added to the label, for example a name followed by " [a]".
        /// </summary>
        internal static Button ActionToButton(ReviewAction<T> action, bool hotkeyTip)
        {
            return UI.Button(hotkeyTip ? action.Name + " [" + action.Key + "]" : action.Name)
                     .Regular()
                     .NoMinSize()
                     .NoWrap()
                     .Compact()
                     .SetIcon(action.Icon, action.Color)
                     .Tooltip(action.Description)
                     .AlignCenter();
        }


        /// <summary>
        /// Cancels any pending action and schedules this one 300 ms later, so rapid presses
        /// collapse into the last one.
        /// </summary>
        void Debounce(Action action)
        {
            window.clearTimeout(_debounceAction);
            _debounceAction = window.setTimeout(t => action(), 300);
        }
        /// <summary>
        /// Returns the element of the deferred root, which follows the status observable.
        /// </summary>
        public HTMLElement Render()
        {
            return _deffered.Render();
        }
    }
}
