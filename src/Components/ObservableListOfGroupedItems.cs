/*
 * Creates ObservableListOfGroupedItems from grouped or flat items, given either directly or as a
 * task. Flat lists are wrapped into a single group with no header, so consumers always receive
 * groups.
 */
using System.Threading.Tasks;
using Tesserae;

namespace Mosaik.Components
{
    public static class ObservableListOfGroupedItems
    {
        public static ObservableListOfGroupedItems<TItem> ForGroupsOfItems<TItem>(Task<ReadOnlyArray<GroupedValues<TItem>>> asyncItemsGenerator)
            => new ObservableListOfGroupedItems<TItem>(asyncItemsGenerator);

        public static ObservableListOfGroupedItems<TItem> ForGroupsOfItems<TItem>(ReadOnlyArray<GroupedValues<TItem>> items)
            => new ObservableListOfGroupedItems<TItem>(items);

        public static ObservableListOfGroupedItems<TItem> ForFlatListOfItems<TItem>(Task<ReadOnlyArray<TItem>> asyncItemsGenerator)
            => new ObservableListOfGroupedItems<TItem>(asyncItemsGenerator.ContinueWith(t =>
            {
                // Runs once the generator task completes. If the task faulted, reading t.Result
                // throws and the continuation faults as well.
                var singleGroup = new GroupedValues<TItem>(optionalHeader: null, values: t.Result);

                return new[] { singleGroup }.AsReadOnlyArray();
            }));

        public static ObservableListOfGroupedItems<TItem> ForFlatListOfItems<TItem>(ReadOnlyArray<TItem> items)
            => new ObservableListOfGroupedItems<TItem>(ForNonObservableFlatListOfItems(items));

        /// <summary>
        /// Returns the single-group array itself, for callers that need grouped values without an
        /// observable wrapper.
        /// </summary>
        public static ReadOnlyArray<GroupedValues<TItem>> ForNonObservableFlatListOfItems<TItem>(ReadOnlyArray<TItem> items) => new[]
        {
            new GroupedValues<TItem>(optionalHeader: null, values: items)
        };
    }
}
