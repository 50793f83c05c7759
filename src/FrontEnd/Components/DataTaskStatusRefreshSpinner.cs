/*
 * Shows one status control for a group of data tasks: an idle component, a spinner, or a brief
 * check mark. The deferred callback reads task state from the shared static dictionaries on
 * DataTaskStatus each time it renders or refreshes, and it also writes expired finished states
 * back as Idle. The first running task in the order the callback sorts them picks the spinner and
 * tooltip. The constructor then registers the container under every task UID and UI location, and
 * subscribes to status events, so status changes can make it refresh.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Mosaik.Schema;
using Tesserae;
using TNT;

namespace Mosaik.FrontEnd.Components
{
	public class DataTaskStatusRefreshSpinner : IComponent
	{
		/// <summary>
		/// Translated once when the type is first used, and shared by every instance as the default
		/// tooltip text.
		/// </summary>
		private static string _refreshText = T.t("Refresh");

		public DataTaskStatusRefreshSpinner(IComponent idleComponent, UID.UID128[] taskUIDs, DataTaskStatus.DataTaskStatusUILocation uiLocation = DataTaskStatus.DataTaskStatusUILocation.RefreshButton)
		{
			// Checked up front because both the render callback and the registration loop below
			// enumerate taskUIDs.
			if (taskUIDs == null)
				throw new ArgumentNullException(nameof(taskUIDs));

			// Each render starts from the idle component with the Refresh tooltip, and then
			// re-reads the current state of every task.
			_container = UI.Defer(async () =>
			{
				IComponent component = idleComponent;
				int runningCount = 0;
				string statusText = _refreshText;
				// Only UIDs already in _stateDict are visited, so the NeverRan fallback is not
				// reached here. Sorting by progress puts tasks with no progress value first:
				// progresses 0.8, none and 0.3 are visited as none, 0.3, 0.8.
				foreach ((UID.UID128 taskUID, DataTaskStatus.DataTaskState dataTaskState, ScheduledTaskSimpleProgress progress) in taskUIDs
							 .Where(t => DataTaskStatus._stateDict.ContainsKey(t))
							 .Select(t => (
								 t,
								 DataTaskStatus._stateDict.TryGetValue(t, out DataTaskStatus.DataTaskState state)
									 ? state
									 : DataTaskStatus.DataTaskState.NeverRan,
								 DataTaskStatus._currentProgressDict.TryGetValue(t, out ScheduledTaskSimpleProgress currentProgress)
									 ? currentProgress
									 : null))
							 .OrderBy(t => t.Item3?.Progress))
				{
					DataTaskStatus.DataTaskState state = dataTaskState;
					// A finished task keeps that state only while its deferred timestamp is under
					// 5 seconds old. Without a timestamp, or once it is older, the task is
					// downgraded to Idle and this is written back to the shared dictionary, so
					// later renders also see Idle.
					if (state == DataTaskStatus.DataTaskState.ShowAsFinished && (!DataTaskStatus._deferredShowAsFinished.TryGetValue(taskUID, out DateTimeOffset dateTimeOffset) || dateTimeOffset.AddSeconds(5.0) <= DateTimeOffset.UtcNow))
					{
						state = DataTaskStatus.DataTaskState.Idle;
						DataTaskStatus._stateDict[taskUID] = DataTaskStatus.DataTaskState.Idle;
					}

					// Each running state raises runningCount, but only the first running task in
					// the sorted order sets the spinner and tooltip; later running tasks only add
					// to the count.
					switch (state)
					{
						case DataTaskStatus.DataTaskState.RunningIndeterminate:
							++runningCount;
							if (runningCount == 1)
							{
								component = UI.Spinner();
								statusText = progress?.Message ?? _refreshText;
								break;
							}
							break;
						case DataTaskStatus.DataTaskState.RunningDeterminate:
							++runningCount;
							if (runningCount == 1)
							{
								component = UI.Spinner();
								statusText = progress?.Message ?? _refreshText;
								break;
							}
							break;
						case DataTaskStatus.DataTaskState.FrontendStarted:
							++runningCount;
							if (runningCount == 1)
							{
								component = UI.Spinner();
								statusText = T.t("Starting...");
								break;
							}
							break;
						case DataTaskStatus.DataTaskState.RunningScheduledTaskWithoutProgress:
							++runningCount;
							if (runningCount == 1)
							{
								component = UI.Spinner();
								statusText = T.t("Syncing...");
								break;
							}
							break;
						// A non-running state restores the idle look only while no running task
						// has been seen yet, so it never undoes an earlier spinner.
						default:
							if (runningCount < 1)
							{
								component = idleComponent;
								statusText = _refreshText;
								break;
							}
							break;
					}
				}

				// With nothing counted as running, the tasks are checked again directly against
				// _stateDict for the two syncing states. An enum value outside the listed cases
				// throws ArgumentOutOfRangeException.
				if (runningCount == 0)
				{
					bool anySyncing = taskUIDs.Any(t =>
					{
						return DataTaskStatus._stateDict.TryGetValue(t, out DataTaskStatus.DataTaskState state) && state switch
						{
							DataTaskStatus.DataTaskState.NeverRan => false,
							DataTaskStatus.DataTaskState.FrontendStarted => true,
							DataTaskStatus.DataTaskState.RunningScheduledTaskWithoutProgress => true,
							DataTaskStatus.DataTaskState.Error => false,
							DataTaskStatus.DataTaskState.RunningIndeterminate => false,
							DataTaskStatus.DataTaskState.RunningDeterminate => false,
							DataTaskStatus.DataTaskState.ShowAsFinished => false,
							DataTaskStatus.DataTaskState.Idle => false,
							_ => throw new ArgumentOutOfRangeException()
						};
					});
					if (anySyncing)
					{
						component = UI.Spinner();
						statusText = T.t("Syncing...");
					}
					else
					{
						// Running states are already ruled out here, so noneFinished is false only
						// when some task is still ShowAsFinished. A UID missing from the
						// dictionary counts as not finished.
						bool noneFinished = taskUIDs.All(t =>
						{
							return !DataTaskStatus._stateDict.TryGetValue(t, out DataTaskStatus.DataTaskState state) || state switch
							{
								DataTaskStatus.DataTaskState.NeverRan => true,
								DataTaskStatus.DataTaskState.FrontendStarted => false,
								DataTaskStatus.DataTaskState.RunningScheduledTaskWithoutProgress => false,
								DataTaskStatus.DataTaskState.Error => true,
								DataTaskStatus.DataTaskState.RunningIndeterminate => false,
								DataTaskStatus.DataTaskState.RunningDeterminate => false,
								DataTaskStatus.DataTaskState.ShowAsFinished => false,
								DataTaskStatus.DataTaskState.Idle => true,
								_ => throw new ArgumentOutOfRangeException()
							};
						});
						if (!noneFinished)
						{
							// The check mark is temporary: a refresh 5 seconds later finds the
							// expired ShowAsFinished and turns it into Idle through the loop
							// above. The refresh is skipped while the app is hidden.
							H5.Core.dom.window.setTimeout(_ =>
							{
								if (App.IsHidden)
									return;
								_container?.Refresh();
							}, 5000.0);
							return UI.Icon("fal fa-check-circle", backgroundColor: "var(--tss-success-background-color)").Tooltip(statusText);
						}
					}
				}

				return component.Tooltip(statusText, placement: TooltipPlacement.Bottom);
			}).WS();
			// Each UID maps to weak references keyed by UI location. A newer spinner at the same
			// location replaces the older one for that task, and the shared registry does not keep
			// this component alive.
			foreach (UID.UID128 taskUID in taskUIDs)
			{
				Dictionary<DataTaskStatus.DataTaskStatusUILocation, WeakRef<IDefer>> containersByLocation = DataTaskStatus._containers.GetOrAdd(taskUID, _ => new Dictionary<DataTaskStatus.DataTaskStatusUILocation, WeakRef<IDefer>>());
				containersByLocation[uiLocation] = new WeakRef<IDefer>(_container);
				DataTaskStatus.RegisterTaskStatusEventHandler(this, taskUID);
			}
		}

		private readonly IDefer _container;

		public H5.Core.dom.HTMLElement Render() => _container.Render();
	}
}
