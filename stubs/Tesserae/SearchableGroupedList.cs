// Stand-in for the Tesserae UI library: a searchable list whose matching items are shown under their group headers.
using System;
using System.Collections.Generic;
using System.Linq;
using static H5.Core.dom;

namespace Tesserae
{
    public class SearchableGroupedList<T> : ComponentBase<SearchableGroupedList<T>, HTMLElement> where T : ISearchableGroupedItem
    {
        private readonly SearchBox _searchBox;
        private readonly HTMLElement _list;
        private readonly List<T> _items;
        private readonly Func<string, IComponent> _groupHeader;
        private IComparer<string> _groupOrdering = StringComparer.OrdinalIgnoreCase;
        private Func<IComponent> _noResults;

        public SearchableGroupedList(IEnumerable<T> items, Func<string, IComponent> groupHeader)
        {
            _items = items?.ToList() ?? new List<T>();
            _groupHeader = groupHeader;
            InnerElement = TssDom.Div("tss-searchablelist");
            _searchBox = new SearchBox().SearchAsYouType().WS();
            _searchBox.OnSearch((s, term) => Refresh());
            var row = TssDom.Div("tss-searchablelist-searchrow");
            row.appendChild(_searchBox.Render());
            _list = TssDom.Div("tss-searchablelist-items");
            InnerElement.appendChild(row);
            InnerElement.appendChild(_list);
            Refresh();
        }

        public SearchableGroupedList<T> WithGroupOrdering(IComparer<string> ordering) { _groupOrdering = ordering; Refresh(); return this; }
        public SearchableGroupedList<T> WithNoResultsMessage(Func<IComponent> noResults) { _noResults = noResults; Refresh(); return this; }
        public SearchableGroupedList<T> CaptureSearchBox(out SearchBox searchBox) { searchBox = _searchBox; return this; }

        public void Refresh()
        {
            TssDom.ClearChildren(_list);
            var term = _searchBox.Text ?? "";
            var matching = _items.Where(i => string.IsNullOrWhiteSpace(term) || i.IsMatch(term)).ToList();
            foreach (var g in matching.GroupBy(i => i.Group ?? "").OrderBy(g => g.Key, _groupOrdering))
            {
                var header = _groupHeader?.Invoke(g.Key);
                if (header != null) _list.appendChild(header.Render());
                foreach (var i in g) _list.appendChild(i.Render().Render());
            }
            if (matching.Count == 0 && _noResults != null) _list.appendChild(_noResults().Render());
        }
    }
}
