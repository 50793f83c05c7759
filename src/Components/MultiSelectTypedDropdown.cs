/*
 * Wraps TypedDropdown in multiple-select mode and keeps its current selection in a field. The
 * constructor seeds the field from initialSelections and then subscribes to
 * _selectedItemsObservable, so SelectedItems reads the field while writes go through
 * SetSelectedItems. Validation hooks the same observable, but only for later changes.
 */
using System;
using Tesserae;
using static Tesserae.UI;

namespace Mosaik.Components
{
    using Tesserae;
    public static class MultiSelectTypedDropdown
    {
        public static MultiSelectTypedDropdown<TItem> For<TItem>(ObservableListOfGroupedItems<TItem> source, Func<TItem, Dropdown.Item> itemRenderer, bool orderAlphabetically = true,
            ReadOnlyArray<TItem> initialSelections = null, ReadOnlyArray<Button> inlineButtons = null)
            => new MultiSelectTypedDropdown<TItem>(source, itemRenderer, orderAlphabetically, initialSelections, inlineButtons);
    }

    public sealed class MultiSelectTypedDropdown<TItem> : TypedDropdown<TItem>, IObservableComponent<ReadOnlyArray<TItem>>, ICanValidate<MultiSelectTypedDropdown<TItem>>
    {
        ReadOnlyArray<TItem> _selectedItems;

        public MultiSelectTypedDropdown(ObservableListOfGroupedItems<TItem> source, Func<TItem, Dropdown.Item> itemRenderer, bool orderAlphabetically = true,
            ReadOnlyArray<TItem> initialSelections = null, ReadOnlyArray<Button> inlineButtons = null)
                : base(source, itemRenderer, Dropdown.SelectMode.Multiple, orderAlphabetically, initialSelections, false, inlineButtons)
        {
            // A null initialSelections becomes an empty array, so SelectedItems is not null until
            // the observable reports a value.
            _selectedItems = initialSelections ?? Array.Empty<TItem>();

            _selectedItemsObservable.Observe(new ObservableEvent.ValueChanged<ReadOnlyArray<TItem>>(value => _selectedItems = value));
        }

        public MultiSelectTypedDropdown<TItem> Required()
        {
            // Returns this, so Required can be chained onto For or onto the constructor.
            IsRequired = true;

            return this;
        }

        public IObservable<ReadOnlyArray<TItem>> AsObservable() => _selectedItemsObservable;

        /// <summary>
        /// Hides the base SelectedItems with new, so code that holds the object as
        /// TypedDropdown&lt;TItem&gt; reaches the base member, not this one.
        /// </summary>
        public new ReadOnlyArray<TItem> SelectedItems
        {
            get => _selectedItems;
            set => SetSelectedItems(value);
        }

        void ICanValidate<MultiSelectTypedDropdown<TItem>>.Attach(ComponentEventHandler<MultiSelectTypedDropdown<TItem>> handler)
        {
            // ObserveFutureChanges skips the current value, so the validation handler runs only
            // after the selection changes.
            _selectedItemsObservable.ObserveFutureChanges(new ObservableEvent.ValueChanged<ReadOnlyArray<TItem>>(_ => handler(this))); // no need to store subscription
        }
    }
}
