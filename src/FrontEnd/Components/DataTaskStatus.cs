/*
 * Tracks the state of background data tasks by task UID in static dictionaries that every widget
 * shares, and renders a small progress bar, a finished check or nothing for one or more of those
 * tasks. State changes come from websocket RefreshTaskStatus messages handled in
 * RegisterTaskStatusEventHandler, and from the static calls that mark a task as started from the
 * frontend, running, removed or failed. Each of these writes _stateDict and then refreshes every
 * container registered in _containers for that task. Each refresh reruns the deferred render built
 * in the constructor: the first non-idle task drives the bar, the first task's message drives the
 * label or tooltip, and an expired ShowAsFinished turns back into Idle. A separate static queue
 * shows at most one reconnect modal per call, and repeats a task's prompt no sooner than every 30
 * minutes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using H5;
using static H5.Core.dom;
using Mosaik.Components;
using Mosaik.Core;
using Mosaik.Core.Shared;
using Mosaik.Schema;
using Newtonsoft.Json;
using Tesserae;
using UID;
using static Mosaik.Components.Sources;
using static TNT.T;

namespace Mosaik.FrontEnd.Components;

public class DataTaskStatus : IComponent
{
    /// <summary>
    /// The render treats the three negative values and the two Running values as non-idle. Error,
    /// ShowAsFinished and Idle fall to the default case, so they never count as non-idle.
    /// </summary>
    public enum DataTaskState
    {
        NeverRan = -3, 
        FrontendStarted = -2, 
        RunningScheduledTaskWithoutProgress = -1, 
        Error = 0,
        RunningIndeterminate = 1,
        RunningDeterminate = 2,
        ShowAsFinished = 3, 
        Idle = 4
    }

    /// <summary>
    /// Returns false for a task with no recorded state. Only the three running states return true,
    /// so FrontendStarted does not count as running here.
    /// </summary>
    private static bool IsCurrentlyRunning(UID128 taskUID)
    {
        if (_stateDict.TryGetValue(taskUID, out var state))
        {
            switch (state)
            {
                case DataTaskState.NeverRan:
                case DataTaskState.FrontendStarted:
                case DataTaskState.Error:
                case DataTaskState.ShowAsFinished:
                case DataTaskState.Idle:
                    return false;
                case DataTaskState.RunningScheduledTaskWithoutProgress:
                case DataTaskState.RunningIndeterminate:
                case DataTaskState.RunningDeterminate:
                    return true;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        return false;
    }

    /// <summary>
    /// Key is task UID, progress is a fraction from 0 to 1.
    /// </summary>
    internal static readonly Dictionary<UID128, ScheduledTaskSimpleProgress> _currentProgressDict = new();
    /// <summary>
    /// Current state per task, shared by every widget. Both the render and the websocket handler
    /// overwrite entries in it.
    /// </summary>
    internal static readonly Dictionary<UID128, DataTaskState> _stateDict = new();
    /// <summary>
    /// Time each task entered ShowAsFinished. The render keeps the check for 5 seconds after this
    /// time and then moves the task to Idle.
    /// </summary>
    internal static readonly Dictionary<UID128, DateTimeOffset> _deferredShowAsFinished = new();

    /// <summary>
    /// For each task, one weak reference per UI location to the deferred container to refresh. A
    /// second widget for the same task and location replaces the first one's entry. The weak
    /// references let unmounted widgets be dropped, and EvictProgressUnusedSpaces prunes the empty
    /// ones.
    /// </summary>
    internal static readonly Dictionary<UID128, Dictionary<DataTaskStatusUILocation, WeakRef<IDefer>>> _containers = new();

    /// <summary>
    /// Set during render from the first task's non-blank message, to "Syncing..." on that path, or
    /// to null when every task is idle or never ran.
    /// </summary>
    public readonly SettableObservable<string> LatestMessage = new();

    private readonly IDefer _container;

    private Action _onShow;
    private Action _onHide;

    /// <summary>
    /// Set on each render. OnHide reads it so a handler attached late still learns that the widget
    /// is already hidden.
    /// </summary>
    private bool _isHidden;

    /// <param name="renderContainableOnly">Draws nothing outside its own box: no tooltip, and the finished check sits inside the row.</param>
    /// <param name="renderOnlyCompleted">Shows only the finished check; while the tasks run the widget stays hidden.</param>
    /// <param name="iconSize">Size in pixels of the finished check (by default the icon's own size).</param>
    /// <param name="animateSize">The widget grows into view when it appears instead of showing at once.</param>
    public DataTaskStatus(UID128[] taskUIDs, DataTaskStatusUILocation uiLocation, int height = 8, bool hasLabel = false, bool showTooltip = true, TooltipPlacement tooltipPlacement = TooltipPlacement.Right,
        bool renderContainableOnly = false, bool renderOnlyCompleted = false, int? iconSize = null, bool animateSize = false)
    {
        if (taskUIDs == null) throw new ArgumentNullException(nameof(taskUIDs));
        // With no room outside the box there is nowhere for a tooltip, so tooltips are turned off
        // regardless of what the caller passed.
        if (renderContainableOnly) showTooltip = false;

        // This delegate runs again on every Refresh. It builds a new progress bar and label each
        // time and reads the shared dictionaries afresh, so a refresh is all it takes to show new
        // state.
        _container = UI.Defer(async () =>
        {
            var progressBar = UI.ProgressIndicator()
                                .H(height)
                                .W(20)
                                .Grow()
                                .PR(4);

            var label = UI.TextBlock()
                          .Tiny()
                          .Secondary()
                          .Ellipsis()
                          .Secondary()
                          .WS()
                          .Ellipsis();

            // Counts running or started tasks seen so far in sorted order. Only the first one
            // (count 1) sets the bar, and later idle entries collapse the bar only while the count
            // is still 0.
            int numNotIdle = 0;

            var anyMessageNotEmpty = false;

            // Tasks with no entry in _stateDict are skipped here entirely. The ascending sort by
            // progress fraction decides which task is handled first.
            foreach (var (taskUID, state, progress) in taskUIDs
                                                      .Where(t => _stateDict.ContainsKey(t))
                                                      .Select(t => (TaskUID: t,
                                                          State: _stateDict.TryGetValue(t, out var state) ? state : DataTaskState.Idle,
                                                          Progress: _currentProgressDict.TryGetValue(t, out var p) ? p : null))
                                                      .OrderBy(t => t.Progress?.Progress)) // this is a defacto way to see which progress tracker is currently doing the active task
                                                                                           // if there's none then we eventually fall all the way through to idle which we push down to the bottom
            {
                // Expiry of the finished check: a task finished at time t still shows as finished
                // at t+3s, but at t+5s or later it becomes Idle here and is written back to the
                // shared dictionary.
                var tempPossibleState = state;
                if (tempPossibleState == DataTaskState.ShowAsFinished &&
                    (!_deferredShowAsFinished.TryGetValue(taskUID, out var showFinishedTimestamp)
                     || showFinishedTimestamp.AddSeconds(5) <= DateTimeOffset.UtcNow))
                {
                    tempPossibleState = DataTaskState.Idle;
                    _stateDict[taskUID] = DataTaskState.Idle;
                }

                // Every running variant except RunningDeterminate shows an indeterminate bar.
                // RunningDeterminate converts the fraction to a percent, for example 0.42 becomes
                // 42.
                switch (tempPossibleState)
                {
                    case DataTaskState.RunningIndeterminate:
                        numNotIdle++;
                        if (numNotIdle == 1)
                        {
                            progressBar.Indeterminated();

                            progressBar.Show();
                        }

                        break;
                    case DataTaskState.RunningDeterminate:
                        numNotIdle++;
                        if (numNotIdle == 1)
                        {
                            progressBar.Progress(100 * progress.Progress);
                            progressBar.Show();
                        }

                        break;


                    case DataTaskState.FrontendStarted:
                        numNotIdle++;
                        if (numNotIdle == 1)
                        {
                            progressBar.Indeterminated();
                            progressBar.Show();
                        }

                        break;


                    case DataTaskState.RunningScheduledTaskWithoutProgress:
                        numNotIdle++;
                        if (numNotIdle == 1)
                        {
                            progressBar.Indeterminated();
                            progressBar.Show();
                        }

                        break;


                    // Error and ShowAsFinished also land here. They hide the bar only when no
                    // running task came earlier in the sort order.
                    case DataTaskState.NeverRan:
                    case DataTaskState.Idle:
                    default:
                        if (numNotIdle < 1)
                        {
                            progressBar.Collapse();
                        }

                        break;
                }

                // Only the first task in sort order supplies the text, since the flag is set after
                // the first pass whether or not the text is empty.
                if (!anyMessageNotEmpty)
                {
                    // For example, message "Loading" at 0.425 gives "Loading, at 42.5%". No
                    // message at 0.5 gives "50.0%". No message and no positive progress gives an
                    // empty string.
                    var text = !string.IsNullOrWhiteSpace(progress?.Message)
                                   ? $"{progress?.Message}{((progress?.Progress > 0) ? $", at {progress?.Progress * 100:n1}%" : string.Empty)}"
                                   : progress?.Progress > 0
                                       ? $"{progress?.Progress * 100:n1}%"
                                       : string.Empty;

                    if (hasLabel)
                    {
                        label.Text = text;
                        // Adds bottom padding so the label under the bar has space.
                        progressBar = progressBar.PB(4);
                    }
                    else if (showTooltip)
                    {
                        progressBar.Tooltip(text, placement: tooltipPlacement);
                    }

                    if (!string.IsNullOrWhiteSpace(progress?.Message))
                    {
                        LatestMessage.Value = progress?.Message;
                    }

                    anyMessageNotEmpty = true;
                }
            }

            // Reset on each render, then set again on each hiding path below.
            _isHidden = false;

            // everything is idle
            if (numNotIdle == 0)
            {
                // show the loading toggle
                // if there's not yet a response from a task status request
                // then show the default "Syncing..." to start
                var anyNeverRan = taskUIDs
                                  .Any(t => _stateDict.TryGetValue(t, out var state)
                                            && state switch
                                            {
                                                DataTaskState.NeverRan => false,
                                                DataTaskState.Error => false,
                                                DataTaskState.RunningIndeterminate => false,
                                                DataTaskState.RunningDeterminate => false,
                                                DataTaskState.ShowAsFinished => false,
                                                DataTaskState.Idle => false,
                                                DataTaskState.FrontendStarted => true,
                                                DataTaskState.RunningScheduledTaskWithoutProgress => true,
                                                _ => throw new ArgumentOutOfRangeException(nameof(state), state, null)
                                            }
                                  );

                if (anyNeverRan)
                {
                    if (renderOnlyCompleted)
                    {
                        // Running: nothing is shown until the tasks finish.
                        _isHidden = true;
                        _container.Collapse();
                        return UI.Empty().AsTask();
                    }

                    // AnimateIn must run before Show, because it only animates while the container
                    // is still display none.
                    AnimateIn(animateSize);
                    _container.Show();
                    _onShow?.Invoke();

                    progressBar.Indeterminated();

                    var defaultMessage = t("Syncing...");
                    if (hasLabel)
                    {
                        label.Text = defaultMessage;
                        progressBar = progressBar.PB(4);
                    }
                    else if (showTooltip)
                    {
                        progressBar.Tooltip(defaultMessage, placement: tooltipPlacement);
                    }

                    LatestMessage.Value = defaultMessage;
                }
                // if we have never had a task and they are not indeterminate then hide
                else
                {
                    // The check icon is pulled up by a negative top margin so it sits above the
                    // row. The label is the one built in this render.
                    var checkmark = UI.HStack().H(height)
                                      .AlignItemsCenter()
                                      .JustifyContent(ItemJustify.Start)
                                      .Children(
                                          label,
                                          UI.Icon("fal fa-check", color: "var(--tss-success-background-color)").MT(-22).PR(2)
                                      );
                    // The icon is the last child of the row, so its margin is reset to 0 to keep
                    // it inside the row.
                    if (renderContainableOnly)
                    {
                        // The check sits inside the row instead of above it.
                        checkmark.Render().lastElementChild.As<HTMLElement>().style.marginTop = "0px";
                    }
                    if (iconSize.HasValue)
                    {
                        checkmark.Render().style.fontSize = iconSize.Value + "px";
                    }

                    // True when every task has no state or is NeverRan, Error or Idle. It is false
                    // as soon as one task is in ShowAsFinished or a running state, and in that
                    // case the check is shown.
                    var allNeverRan = taskUIDs
                                      .All(t => !_stateDict.TryGetValue(t, out var state)
                                                || state switch
                                                {
                                                    DataTaskState.NeverRan => true,
                                                    DataTaskState.Error => true,
                                                    DataTaskState.Idle => true,
                                                    DataTaskState.FrontendStarted => false,
                                                    DataTaskState.RunningScheduledTaskWithoutProgress => false,
                                                    DataTaskState.RunningIndeterminate => false,
                                                    DataTaskState.RunningDeterminate => false,
                                                    DataTaskState.ShowAsFinished => false,
                                                    _ => throw new ArgumentOutOfRangeException(nameof(state), state, null)
                                                }
                                      );

                    // Hides the widget and notifies the OnHide handler. The tooltip is removed so
                    // a stale message does not stay attached.
                    if (allNeverRan)
                    {
                        LatestMessage.Value = null;
                        _isHidden = true;
                        _onHide?.Invoke();
                        _container.Collapse();
                        progressBar.RemoveTooltip();
                    }
                    else
                    {
                        AnimateIn(animateSize);
                        _container.Show();
                        _onShow?.Invoke();
                        // Rerenders after 5000 ms, which matches the 5 second ShowAsFinished
                        // window, so the check disappears without waiting for another message. The
                        // rerender is skipped while the app is hidden.
                        window.setTimeout((_) =>
                        {
                            if (!App.IsHidden)
                            {
                                _container?.Refresh();
                            }
                        }, 5000);

                        return checkmark.AsTask();
                    }
                }
            }
            else if (renderOnlyCompleted)
            {
                // Running: nothing is shown until the tasks finish.
                _isHidden = true;
                _container.Collapse();
                progressBar.RemoveTooltip();
            }
            else
            {
                AnimateIn(animateSize);
                _container.Show();
                _onShow?.Invoke();
            }

            return UI.VStack().Children(
                UI.HStack().H(height)
                  .AlignItemsCenter()
                  .Children(
                      progressBar
                  ),
                label
            ).AsTask();
        }).WS();

        // Registers this widget for every task it shows. The lambda reads _onUpdate when a message
        // arrives, so handlers added later through OnUpdate still receive updates.
        foreach (var taskUID in taskUIDs)
        {
            _containers.GetOrAdd(taskUID, _ => new()
                                )[uiLocation] = new(_container);

            RegisterTaskStatusEventHandler(this, taskUID, () => _onUpdate);
        }
    }

    /// <summary>
    /// Subscribes without an update callback. The handler then only updates the shared state and
    /// refreshes the registered containers.
    /// </summary>
    internal static void RegisterTaskStatusEventHandler(IComponent component, UID128 taskUID) => RegisterTaskStatusEventHandler(component, taskUID, null);

    internal static void RegisterTaskStatusEventHandler(IComponent component, UID128 taskUID, Func<StatusEventHandler> onUpdate)
    {
        Mosaik.API.Websocket.Subscribe(component, SocketMsgType.RefreshTaskStatus, taskUID,
            (msg) =>
            {
                // While the app is hidden, the message body is ignored and the task is forced to
                // Idle in the else branch below.
                if (!App.IsHidden)
                {
                    try
                    {
                        var update = JsonConvert.DeserializeObject<ScheduledTaskSimpleProgress>(msg);
                        _currentProgressDict[taskUID] = update;

                        // Mapping of the progress value: a negative value such as -1 means
                        // indeterminate running; exactly 0 or 1 and above means finished; a value
                        // between them, such as 0.3, means determinate at 30%.
                        if (update.Progress < 0)
                        {
                            _stateDict[taskUID] = DataTaskState.RunningIndeterminate;
                        }
                        else if (update.Progress is 0 or >= 1)
                        {
                            // The progress entry for this task was stored just above. That matters
                            // here because RemoveRunningScheduledTask only acts on tasks with no
                            // progress entry.
                            RemoveRunningScheduledTask(taskUID);

                            // A task that was active in any way moves to ShowAsFinished with a
                            // timestamp so the check mark can be shown; a task that was never seen
                            // running goes straight to Idle. A task with no recorded state yet is
                            // treated as never seen running.
                            switch (_stateDict.TryGetValue(taskUID, out var previousState) ? previousState : DataTaskState.Idle)
                            {
                                case DataTaskState.FrontendStarted:
                                case DataTaskState.RunningScheduledTaskWithoutProgress:
                                case DataTaskState.RunningIndeterminate:
                                case DataTaskState.RunningDeterminate:
                                case DataTaskState.ShowAsFinished:
                                    _deferredShowAsFinished[taskUID] = DateTimeOffset.UtcNow;
                                    _stateDict[taskUID] = DataTaskState.ShowAsFinished;
                                    break;
                                case DataTaskState.NeverRan:
                                case DataTaskState.Idle:
                                default:
                                    _stateDict[taskUID] = DataTaskState.Idle;
                                    break;
                            }
                        }
                        else
                        {
                            _stateDict[taskUID] = DataTaskState.RunningDeterminate;
                        }

                        // Hands the parsed update to the widget's OnUpdate subscribers, if any,
                        // before the containers are refreshed.
                        onUpdate?.Invoke()?.Invoke(update);

                        if (_containers.TryGetValue(taskUID, out var dict))
                        {
                            foreach (var kvp in dict)
                            {
                                kvp.Value.Deref()?.Refresh();
                            }
                        }

                        return;
                    }
                    catch (Exception)
                    {
                        // Any exception thrown while parsing or applying the message is logged
                        // with the raw message, and the shared state is left as far as it got.
                        H5.Core.dom.console.error($"failed to deserialize message status: {msg}");
                    }
                }
                else
                {
                    // Acts only when the state changes to Idle. Repeated messages while the app is
                    // hidden do not trigger more refreshes.
                    if (!_stateDict.TryGetValue(taskUID, out var state) || state != DataTaskState.Idle)
                    {
                        _stateDict[taskUID] = DataTaskState.Idle;

                        // Subscribers get a synthetic finished update, with progress 1 and an
                        // empty message, in place of the real message.
                        onUpdate?.Invoke()?.Invoke(new ScheduledTaskSimpleProgress
                        {
                            Progress = 1,
                            Message = "",
                            Time = DateTimeOffset.UtcNow
                        });

                        if (_containers.TryGetValue(taskUID, out var dict))
                        {
                            foreach (var kvp in dict)
                            {
                                kvp.Value.Deref()?.Refresh();
                            }
                        }

                        return;
                    }
                }
            });
    }

    /// <summary>
    /// Single-task form. It does not forward a tooltip placement, so the placement stays Right.
    /// </summary>
    public DataTaskStatus(UID128 taskUID, DataTaskStatusUILocation uiLocation, int height = 8, bool hasLabel = false, bool showTooltip = true,
        bool renderContainableOnly = false, bool renderOnlyCompleted = false, int? iconSize = null, bool animateSize = false)
        : this(new[] { taskUID }, uiLocation, height, hasLabel, showTooltip, renderContainableOnly: renderContainableOnly, renderOnlyCompleted: renderOnlyCompleted, iconSize: iconSize, animateSize: animateSize)
    {
    }

    /// <summary>With animate, a widget that is not on view grows into it as it is shown next.</summary>
    private void AnimateIn(bool animate)
    {
        // Reads the rendered element's display value. Only a widget that is currently hidden gets
        // the 200 ms scaleY and opacity animation.
        if (animate && _container.Render().style.display == "none")
        {
            Script.Write("{0}.animate([{ transform: 'scaleY(0)', opacity: 0 }, { transform: 'scaleY(1)', opacity: 1 }], { duration: 200, easing: 'ease-out' })", _container.Render());
        }
    }

    /// <summary>
    /// Call with every task UID still on screen. Progress for any other task is dropped, but its
    /// _stateDict entry is kept.
    /// </summary>
    public static void EvictProgressUnusedSpaces(UID128[] shownTasks)
    {
        foreach (var unusedTask in _currentProgressDict.Keys
                                                       .Where((k) => !shownTasks.Contains(k))
                                                       .ToArray())
        {
            _currentProgressDict.Remove(unusedTask);
        }

        // Iterates over snapshots taken with ToArray, so entries can be removed from the
        // dictionaries inside the loops.
        foreach (var (task, dict) in _containers.ToArray())
        {
            if (dict == null)
            {
                throw new InvalidOperationException("_containers doesn't have any data task status refs : " + (string)task);
            }

            // Drops each location whose widget has been collected or is no longer mounted.
            foreach (var kvp in dict.Where((s) => s.Value.Deref() == null || !s.Value.Deref().IsMounted()).ToArray())
            {
                if (_containers.TryGetValue(task, out var refresh))
                {
                    refresh.Remove(kvp.Key);
                }
            }

            // if there are no more UIs listening for this task update
            // remove it from the list of UIs being updated
            if (!dict.Any())
            {
                _containers.Remove(task);
            }
        }
    }

    public HTMLElement Render() => _container.Render();

    /// <summary>
    /// A task that is already running keeps its state, so a click does not reset a determinate bar
    /// to indeterminate. Its containers are still refreshed.
    /// </summary>
    public static void AddStartedScheduledTaskFromFrontendClick(params UID128[] taskUIDs)
    {
        foreach (var taskUID in taskUIDs)
        {
            if (!IsCurrentlyRunning(taskUID))
            {
                _stateDict[taskUID] = DataTaskState.FrontendStarted;
            }
        }

        foreach (var taskUID in taskUIDs)
        {
            if (_containers.TryGetValue(taskUID, out var dict))
            {
                foreach (var kvp in dict)
                {
                    kvp.Value.Deref()?.Refresh();
                }
            }
        }
    }

    /// <summary>
    /// Sets Error unconditionally. The render then collapses the bar and counts Error like
    /// NeverRan, so a failed task's widget hides.
    /// </summary>
    public static void DataTaskStatusError(params UID128[] taskUIDs)
    {
        foreach (var taskUID in taskUIDs)
        {
            _stateDict[taskUID] = DataTaskState.Error;
        }

        foreach (var taskUID in taskUIDs)
        {
            if (_containers.TryGetValue(taskUID, out var dict))
            {
                foreach (var kvp in dict)
                {
                    kvp.Value.Deref()?.Refresh();
                }
            }
        }
    }

    /// <summary>
    /// Does nothing once a progress message has been stored for the task, so the more detailed
    /// state from the websocket is never overwritten.
    /// </summary>
    public static void AddRunningScheduledTask(UID128 taskUID)
    {
        if (!_currentProgressDict.ContainsKey(taskUID))
        {
            _stateDict[taskUID] = DataTaskState.RunningScheduledTaskWithoutProgress;

            if (_containers.TryGetValue(taskUID, out var dict))
            {
                foreach (var kvp in dict)
                {
                    kvp.Value.Deref()?.Refresh();
                }
            }
        }
    }

    /// <summary>
    /// Uses the same guard as AddRunningScheduledTask: only a task with no stored progress is set
    /// to Idle here.
    /// </summary>
    public static void RemoveRunningScheduledTask(UID128 taskUID)
    {
        if (!_currentProgressDict.ContainsKey(taskUID))
        {
            _stateDict[taskUID] = DataTaskState.Idle;

            if (_containers.TryGetValue(taskUID, out var dict))
            {
                foreach (var kvp in dict)
                {
                    kvp.Value.Deref()?.Refresh();
                }
            }
        }
    }

    /// <summary>
    /// Replaces any earlier handler. If the last render already hid the widget, the handler runs at
    /// once.
    /// </summary>
    internal void OnHide(Action onHide)
    {
        _onHide = onHide;

        // fire event right away to prevent any race conditions
        if (_isHidden)
        {
            _onHide();
        }
    }

    /// <summary>
    /// Unlike OnHide, this does not fire at once if the widget is already showing. It runs only on
    /// the next render that shows it.
    /// </summary>
    internal void OnShow(Action onShow) => _onShow = onShow;

    public delegate void StatusEventHandler(ScheduledTaskSimpleProgress progressStatus);

    public enum DataTaskStatusUILocation
    {
        Sidebar,
        RefreshButton,
        Embedded,
        RefreshButtonModal
    }

    private event StatusEventHandler _onUpdate;

    /// <summary>
    /// Handlers accumulate. Each one receives every progress update for any task this widget shows.
    /// </summary>
    public void OnUpdate(StatusEventHandler onUpdate)
    {
        _onUpdate += onUpdate;
    }

    /// <summary>
    /// Maps task UID to the connector task and the time its modal was last shown. Null means the
    /// modal has never been shown.
    /// </summary>
    private static Dictionary<UID128, (UserDataConnectorTask task, DateTimeOffset? shownTime)> DataTasksUserReauthorizationRequired = new();

    private static Debouncer debouncer = new();

    private static TimeSpan TimeBetweenReconnectNudges = TimeSpan.FromMinutes(30);

    public static void RemoveToReauthorizeNudgeQueue(UID128 taskUID)
    {
        // Removes the task so no further reconnect modal is offered for it.
        DataTasksUserReauthorizationRequired?.Remove(taskUID);
    }

    public static void AddToReauthorizeNudgeQueue(UserDataConnectorTask userDataConnectorTask)
    {
        // TryAdd keeps an existing entry, so adding a task again does not reset its last shown
        // time.
        DataTasksUserReauthorizationRequired.TryAdd(userDataConnectorTask.TaskUID, (userDataConnectorTask, null));

        // Calls made within 2000 ms of each other go through the debouncer before the modal logic
        // runs.
        debouncer.Debounce(() => ShowNextReauthModal(), 2000);
    }

    /// <summary>
    /// Goes through a snapshot of the queue and shows the first entry that is due. It then stops,
    /// so at most one modal opens per call.
    /// </summary>
    private static void ShowNextReauthModal()
    {
        foreach (var (id, (task, shownTime)) in (DataTasksUserReauthorizationRequired.ToArray()))
        {
            // For example, an entry shown 10 minutes ago is skipped, while one shown 31 minutes
            // ago is shown again.
            if (shownTime is null || DateTimeOffset.UtcNow - shownTime.Value > TimeBetweenReconnectNudges)
            {
                var sourceName = task.DisplayName;
                var source = GetSourceDisplay(sourceName);

                var content = UI.VStack()
                                .Children(
                                    source.IconOrImageCompoinent().W(48).H(48),
                                    UI.TextBlock(t($"There was an issue connecting to {sourceName}. Click Reconnect below to fix this."))
                                      .PT(28)
                                      .SemiBold()
                                      .TextCenter()
                                      .MaxWidth(400.px())
                                      .BreakSpaces()
                                ).WS()
                                .AlignItemsCenter()
                                .PT(16)
                                .JustifyContent(ItemJustify.Center);

                var md = SimpleModal.Modal(content)
                                          .NoLightDismiss();

                var stack = SimpleModal.ContentStack().W(400)
                                       .PT(16);

                // Waits for the connect flow to finish before closing the modal. The entry stays
                // queued until RemoveToReauthorizeNudgeQueue is called.
                var reconnectButton = UI.Button(t("Reconnect")).W(120).NoWrap()
                                       .Primary()
                                       .H(64)
                                       .Class("btn-get-started")
                                       .OnClickSpinWhile(async () =>
                                       {
                                           await task.ShowConnectAsync();

                                           md.Hide();
                                       });

                // Closes the modal only. The entry stays in the queue, so it can be shown again
                // after 30 minutes.
                var closeButton = UI.Button(t("Not Now")).W(120).NoWrap()
                                    .H(64)
                                    .Class("btn-get-started")
                                    .OnClick(() =>
                                    {
                                        md.Hide();
                                    });

                stack.Add(
                    UI.HStack().PT(16).PB(16)
                      .WS()
                      .JustifyContent(ItemJustify.Around)
                      .Children(
                          reconnectButton,
                          closeButton
                      )
                );

                md.Content(stack);

                md.Show();
                // The entry is a value tuple, so it is copied, given a new time and written back.
                // Changing only the copy would leave the stored shown time as it was.
                var originalValue = DataTasksUserReauthorizationRequired[id];
                originalValue.shownTime = DateTimeOffset.UtcNow;
                DataTasksUserReauthorizationRequired[id] = originalValue;
                // Stops after one modal so several connectors do not open stacked modals at once.
                break;
            }
        }
    }
}
