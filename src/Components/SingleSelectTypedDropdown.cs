using Mosaik.Schema;
using System;
using System.Linq;
using Tesserae;

namespace Mosaik.Components
{
    using Tesserae;
    /// <summary>
    /// Wrapper around <see cref="SingleSelectTypedDropdown{TItem}"/> that exposes a nicer API. Reason for
    /// existence is type-inference on SingleSelectTypedDropdown{TItem} is all or nothing.
    /// </summary>
    public static class SingleSelectTypedDropdown
    {
        /// <summary>
        /// Builds the dropdown with TItem inferred from the source, so callers name no type
        /// arguments.
        /// </summary>
        public static SingleSelectTypedDropdown<TItem> For<TItem>(ObservableListOfGroupedItems<TItem> source, Func<TItem, Tesserae.Dropdown.Item> itemRenderer, bool orderAlphabetically = true, Optional<TItem> initialSelection = default, bool offerBlankOption = false, ReadOnlyArray<Tesserae.Button> inlineButtons = null)
        {
            return new SingleSelectTypedDropdown<TItem>(source, itemRenderer, orderAlphabetically, initialSelection, offerBlankOption, inlineButtons);
        }
    }

    /// <summary>
    /// This is a wrapper around <see cref="TypedDropdown{TItem}"/> to make single-selection state tracking easier and provide
    /// intuitive result handling (without index math). This wrapper also exposes the observable state of the current selection.
    /// </summary>
    public sealed class SingleSelectTypedDropdown<TItem> : TypedDropdown<TItem>, IObservableComponent<Optional<TItem>>, ICanValidate<SingleSelectTypedDropdown<TItem>>, IComponent
    {
#pragma warning disable 0618
        private readonly SettableObservable<Optional<TItem>> _singleSelectedItemObservable;
#pragma warning restore 0618

        public SingleSelectTypedDropdown(ObservableListOfGroupedItems<TItem> source, Func<TItem, Tesserae.Dropdown.Item> itemRenderer, bool orderAlphabetically = true, Optional<TItem> initialSelection = default, bool offerBlankOption = false, ReadOnlyArray<Tesserae.Button> inlineButtons = null)
            : base(source, itemRenderer, Tesserae.Dropdown.SelectMode.Single, orderAlphabetically, GetInitialSelections(initialSelection), offerBlankOption, inlineButtons)
        {
            // Starts empty and is filled by the subscription below, which runs at once with the
            // base class's initial selections.
            _singleSelectedItemObservable = new SettableObservable<Optional<TItem>>(default(Optional<TItem>));
            _selectedItemsObservable.Observe(selectedItems =>
            {
                // In single mode at most one item is expected. An empty selection becomes an empty
                // Optional rather than default(TItem).
                _singleSelectedItemObservable.Value = selectedItems.Any()
                    ? selectedItems.First()
                    : default(Optional<TItem>);
            });
        }

        // for convenience indicate null as invalid
        public SingleSelectTypedDropdown<TItem> Required()
        {
            // Forwards to the underlying Tesserae dropdown's required flag.
            IsRequired = true;
            return this;
        }

        // publish the selected item state to anything observing.
        public IObservable<Optional<TItem>> AsObservable() => _singleSelectedItemObservable;

        public Optional<TItem> SelectedItem
        {
            get => _singleSelectedItemObservable.Value;
            // An empty Optional clears the selection. Items not in the last rendered list cannot
            // be selected.
            set => SetSelectedItems(value.HasValue ? new[] { value.Value } : Array.Empty<TItem>());
        }

        void ICanValidate<SingleSelectTypedDropdown<TItem>>.Attach(ComponentEventHandler<SingleSelectTypedDropdown<TItem>> handler)
        {
            // Validation runs only on later selection changes, not once for the initial value.
            _singleSelectedItemObservable.ObserveFutureChanges(_ => handler.Invoke(this));
        }

        /// <summary>
        /// For example, an Optional holding X gives [X], and an empty one gives [].
        /// </summary>
        private static ReadOnlyArray<TItem> GetInitialSelections(Optional<TItem> initialSelection)
            => initialSelection.HasValue
                ? new[] { initialSelection.Value }
                : Array.Empty<TItem>();
	}
}
