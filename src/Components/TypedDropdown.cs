using H5;
using static H5.Core.dom;
using System;
using System.Collections.Generic;
using System.Linq;
using Tesserae;

namespace Mosaik.Components
{
    using Tesserae;
	/// <summary>
	/// Wraps <see cref="Tesserae.Dropdown"/> providing automagical two-way mappings between the values contained
	/// in the grouped values allowing developers to treat the dropdown control as a simple select list that returns
	/// values directly! This wrapper also exposes nicer API for handling the initial value in terms of the original
	/// source enumration, helps with change tracking and provides a default empty option when requested.
	///
	/// <p>This wrapper is the base-level wrapper over Tesserae.Dropdown for which all other dropdowns extend but will
	/// rarely be used on their own.</p>
	/// </summary>
	public abstract class TypedDropdown<TItem> : IComponent, ICanValidate
	{
		protected readonly IObservable<ReadOnlyArray<TItem>> _selectedItemsObservable;
		private readonly Tesserae.Dropdown _dropdown;
		private readonly IComponent _rendered;
		private readonly ReadOnlyArray<Tesserae.Button> _inlineButtons;

		private Dictionary<Tesserae.Dropdown.Item, TItem> _lastRenderedDropdownItemToSourceValueLookup;

		protected TypedDropdown(ObservableListOfGroupedItems<TItem> source, Func<TItem, Tesserae.Dropdown.Item> itemRenderer, Tesserae.Dropdown.SelectMode selectMode, bool orderAlphabetically, ReadOnlyArray<TItem> initialSelections, bool offerBlankOption, ReadOnlyArray<Tesserae.Button> inlineButtons)
		{
			if (source == null) throw new ArgumentNullException(nameof(source));
			if (itemRenderer == null) throw new ArgumentNullException(nameof(itemRenderer));
			// Buttons are placed directly into the stack, so a null button is rejected here rather
			// than failing during rendering.
			if (inlineButtons != null && inlineButtons.Any(b => b == null)) throw new ArgumentException($"null reference encountered in", nameof(inlineButtons));

			// track the currently selected items using a settable observable that starts with the initial selections, if any
			var selectedItemsObservable = new SettableObservable<ReadOnlyArray<TItem>>(initialSelections ?? Array.Empty<TItem>(), ReadOnlyArrayEqualityComparer.Instance);

			// use Tesserae Dropdown to do the actual rendering
			_dropdown = new Tesserae.Dropdown();

			// support single and multi selection
			if (selectMode == Tesserae.Dropdown.SelectMode.Single)
				_dropdown.Single();
			else
				_dropdown.Multi();
			
			// initially nothing is rendered
			_lastRenderedDropdownItemToSourceValueLookup = new Dictionary<Tesserae.Dropdown.Item, TItem>();

			// whenever the underlying grouped options change, the dropdown needs to adjust its list
			source.Observe(newItemsRetriever =>
			{
				// Items are given as a factory that the dropdown calls on load. The retriever is
				// awaited there, not here.
				_dropdown.Items(async () =>
				{
					// get the new items from the grouped values
					var withGroupHeaders = await newItemsRetriever;
					// A fresh map is built and swapped in only at the end, so selection mapping
					// never sees a half-built lookup.
					var renderedDropdownItemToSourceValueLookup = new Dictionary<Tesserae.Dropdown.Item, TItem>();
					var toDisplay = new List<Tesserae.Dropdown.Item>();

					// Groups are ordered by header, with null headers comparing first. LINQ
					// OrderBy is stable, so equal headers keep their source order.
					if (orderAlphabetically)
					{
						// stable sort since further group would be determinstic
						withGroupHeaders = withGroupHeaders.OrderBy(group => group.OptionalHeader, StringComparer.OrdinalIgnoreCase).ToArray();
					}

					foreach (var group in withGroupHeaders)
					{
						// An empty group is skipped entirely, so it never shows an orphan header.
						if (!group.Values.Any()) continue;
						
						// A group without a header lists its items with no header row.
						if (!string.IsNullOrWhiteSpace(group.OptionalHeader))
						{
							toDisplay.Add(new Tesserae.Dropdown.Item(group.OptionalHeader).Header());
						}

						var forGroup = new List<Tesserae.Dropdown.Item>();
						foreach (var itemForRendering in group.Values)
						{
							// track old state so the new list can be re-created as close to the original as possible
							// in case the item list is changing
							var renderedDropdownItem = itemRenderer(itemForRendering);
							// Selection is restored from the tracked source values, not from old
							// dropdown items, because every item is newly rendered on each load.
							if (selectedItemsObservable.Value.Contains(itemForRendering))
							{
								renderedDropdownItem.IsSelected = true;
							}
							// Dictionary.Add throws if the renderer returns the same Item instance
							// twice, for example for duplicate values.
							renderedDropdownItemToSourceValueLookup.Add(renderedDropdownItem, itemForRendering);
							forGroup.Add(renderedDropdownItem);
						}

						if (orderAlphabetically)
						{
							// Items are sorted within their own group only, by the rendered text,
							// so they never cross group headers.
							forGroup.Sort((x, y) => StringComparer.OrdinalIgnoreCase.Compare(x?.Text, y?.Text));
						}

						toDisplay.AddRange(forGroup);
					}

					// explicit blank option only if any items are there
					if (toDisplay.Any() && offerBlankOption)
					{
						// The blank item is absent from the lookup, so choosing it maps to no
						// value and clears the selection.
						toDisplay.Insert(0, new Tesserae.Dropdown.Item("- None -"));
					}

					// The lookup is replaced only after every group is rendered, so it matches the
					// items returned to the dropdown.
					_lastRenderedDropdownItemToSourceValueLookup = renderedDropdownItemToSourceValueLookup;
					return toDisplay.ToArray();
				});

				// Loading is started without awaiting, so the observer returns at once and later
				// updates may overlap.
				_dropdown.LoadItemsAsync().FireAndForget();
			});

			// update the state of the selected items observable
			_dropdown.AsObservable().ObserveFutureChanges(newSelectedDropdownItems =>
			{
				// map back to the selected item
				selectedItemsObservable.Value = _dropdown.SelectedItems
					.Select(dropdownItem =>
						_lastRenderedDropdownItemToSourceValueLookup.TryGetValue(dropdownItem, out var sourceValue)
							? new {
								GotValue = true,
								Value = sourceValue
							  }
							: new {
								GotValue = false,
								Value = default(TItem)
							  }
					)
					.Where(entry => entry.GotValue)
					.Select(entry => entry.Value)
					.ToArray();
			});

			_rendered = _dropdown;
			if (inlineButtons != null && inlineButtons.Any())
			{
				// The dropdown grows to fill the row, and the buttons keep their natural width to
				// its right.
				_rendered = UI.HStack().Children(new IComponent[] { _rendered.Grow() }.Concat(inlineButtons).ToArray());
			}

			_inlineButtons = inlineButtons;
			_selectedItemsObservable = selectedItemsObservable;
		}

		/// <summary>
		/// Renders either the bare dropdown or the stack that holds it with the inline buttons.
		/// </summary>
		public H5.Core.dom.HTMLElement Render() => _rendered.Render();

		public bool IsRequired { get => _dropdown.IsRequired; set => _dropdown.IsRequired = value; }
		
		public bool IsInvalid { get => _dropdown.IsInvalid; set => _dropdown.IsInvalid = value; }

		public string Error
		{
			get => _dropdown.Error;
			set => _dropdown.Error = value;
		}

		public bool IsEnabled
        {
			get => _dropdown.IsEnabled;
	        set
	        {
		        _dropdown.IsEnabled = value;
		        if (_inlineButtons != null)
		        {
			        foreach (var button in _inlineButtons)
				        button.IsEnabled = value;
		        }
		        
		        // Any open popup is closed on every enable change, so a disabled dropdown does not
		        // stay expanded.
		        _dropdown.Hide();
	        }
        }

		protected void SetSelectedItems(ReadOnlyArray<TItem> toSelect)
		{
			if (toSelect == null) throw new ArgumentNullException(nameof(toSelect));

			// because ==/.Equals could be overridden, the simplest way to support change tracking is through
			// HashSets because it can be mapped back out to native value types via toSelect
			var selectingItems = toSelect.ToHashSet();
			// Only items from the last render are touched. Values in toSelect with no rendered
			// item are ignored.
			foreach (var kvp in _lastRenderedDropdownItemToSourceValueLookup.Select(kvp => new { DropDownItem = kvp.Key, ItemValue = kvp.Value }))
			{
				// Sets flags on the Tesserae items. The selection observable updates only through
				// the dropdown's own change notifications.
				kvp.DropDownItem.IsSelected = selectingItems.Contains(kvp.ItemValue);
			}
		}

		/// <summary>
		/// Compares element by element in order, so the same items in a different order count as a
		/// change.
		/// </summary>
		private sealed class ReadOnlyArrayEqualityComparer : IEqualityComparer<ReadOnlyArray<TItem>>
		{
			public static ReadOnlyArrayEqualityComparer Instance { get; } = new ReadOnlyArrayEqualityComparer();

			private ReadOnlyArrayEqualityComparer(){}

			public bool Equals(ReadOnlyArray<TItem> x, ReadOnlyArray<TItem> y)
			{
				if (x == null && y == null) return true;
				if (x == null || y == null) return false;
				if (x.Length != y.Length) return false;
				for (int i = 0; i < x.Length; i++)
				{

					var valueLeft = x[i];
					var valueRight = y[i];
					// Two nulls at the same position are equal, and a null never equals a non-null
					// value.
					if (valueLeft == null && valueRight == null)
						continue;
					if (valueLeft == null || valueRight == null)
						return false;
					if (!valueLeft.Equals(valueRight))
						return false;
				}

				return true;
			}

			public int GetHashCode(ReadOnlyArray<TItem> obj)
			{
				if (obj == null) return 0;

				unchecked
				{
					// FNV-style constants are used for mixing. Overflow wraps, so hashes may be
					// negative.
					int hash = (int)2166136261;
					foreach (var value in obj)
					{
						// Null entries are skipped, so [null, a] and [a] hash alike. Equals still
						// tells them apart by length.
						if (value != null)
							hash = (hash * 16777619) ^ value.GetHashCode();
					}
					return hash;
				}
			}
		}
	}
}
