using System;
using System.Threading.Tasks;
using Tesserae;

// ReSharper disable once CheckNamespace
namespace Mosaik.Components
{
    using Tesserae;
    /// <summary>
    /// Wrapper around an observable list of values that are organized by zero or more <see cref="GroupedValues{TItem}"/>s. The list can be updated
    /// at any time using the provided members. Note this implements IObservable such that anything listening for changes
    /// to the contained items will be called when the list is swapped out as well.
    /// </summary>
    public sealed class ObservableListOfGroupedItems<TItem> : IObservable<Task<ReadOnlyArray<GroupedValues<TItem>>>>
    {
		public ObservableListOfGroupedItems(Task<ReadOnlyArray<GroupedValues<TItem>>> asyncItemsGenerator)
		{
			// The task is stored as given and is not awaited here. Each observer awaits it when
			// the dropdown next loads its items.
			_asyncItemsGenerator = asyncItemsGenerator ?? throw new ArgumentNullException(nameof(asyncItemsGenerator));
		}

		/// <summary>
		/// Wraps a ready list in a completed task, so observers always receive a task whether the
		/// items are fixed or fetched.
		/// </summary>
		public ObservableListOfGroupedItems(ReadOnlyArray<GroupedValues<TItem>> items)
			: this(Task.FromResult(items ?? throw new ArgumentNullException(nameof(items))))
		{
		}

		// Changes the currently available items to be rendered into a select list. Note any pre-selected item remains pre-selected.
		public void Update(ReadOnlyArray<GroupedValues<TItem>> items)
		{
			if (items == null) throw new ArgumentNullException(nameof(items));
			// Delegates so both update paths share one place that replaces the task and notifies
			// observers.
			UpdateWithAsyncRetriever(Task.FromResult(items));
		}
		
		public void UpdateWithAsyncRetriever(Task<ReadOnlyArray<GroupedValues<TItem>>> asyncItemsGenerator)
		{
			if (asyncItemsGenerator == null) throw new ArgumentNullException(nameof(asyncItemsGenerator));
			// The task is replaced before observers are invoked, so the interface Value already
			// returns the new task inside a callback.
			_asyncItemsGenerator = asyncItemsGenerator;
			// Observers get the task itself rather than its result. A slow earlier task can still
			// finish after this one.
			OnValueChanged?.Invoke(_asyncItemsGenerator);
		}

		#region IObservableValue<Task<ReadOnlyArray<GroupedValues<TItem>>>>
		Task<ReadOnlyArray<GroupedValues<TItem>>> IObservable<Task<ReadOnlyArray<GroupedValues<TItem>>>>.Value => _asyncItemsGenerator;

		/// <summary>
		/// Subscribe to changes to the contained list. The retriever func will be called whenever updates are
		/// made. Call <see cref="StopObserving"/> when done.
		/// </summary>
		public void Observe(ObservableEvent.ValueChanged<Task<ReadOnlyArray<GroupedValues<TItem>>>> valueGetter) => Observe(valueGetter, callbackImmediately: true);
		public void ObserveFutureChanges(ObservableEvent.ValueChanged<Task<ReadOnlyArray<GroupedValues<TItem>>>> valueGetter) => Observe(valueGetter, callbackImmediately: false);

		private void Observe(ObservableEvent.ValueChanged<Task<ReadOnlyArray<GroupedValues<TItem>>>> valueGetter, bool callbackImmediately = true)
		{
			// The handler is subscribed before the immediate callback, so an update made from
			// inside that callback still reaches it.
			OnValueChanged += valueGetter;

			// immediately when requested
			if (callbackImmediately) valueGetter.Invoke(_asyncItemsGenerator);
		}

		/// <summary>
		/// Stops observing changes to the contained list of items.
		/// </summary>
		public void StopObserving(ObservableEvent.ValueChanged<Task<ReadOnlyArray<GroupedValues<TItem>>>> valueGetter) => OnValueChanged -= valueGetter;
		#endregion IObservableValue<Task<ReadOnlyArray<GroupedValues<TItem>>>>

		private Task<ReadOnlyArray<GroupedValues<TItem>>> _asyncItemsGenerator;
		private event ObservableEvent.ValueChanged<Task<ReadOnlyArray<GroupedValues<TItem>>>> OnValueChanged;

	}
}
