// Stand-in for the Tesserae UI library: a list with a search box that shows the items matching the search.
using System;
using System.Collections.Generic;
using System.Linq;
using static H5.Core.dom;

namespace Tesserae
{
    public class SearchableList<T> : ComponentBase<SearchableList<T>, HTMLElement> where T : ISearchableItem
    {
        private readonly SearchBox _searchBox;
        private readonly HTMLElement _searchRow;
        private readonly HTMLElement _list;
        private readonly List<T> _items;
        private Func<IComponent> _noResults;

        public SearchableList(IEnumerable<T> items, params UnitSize[] columns)
        {
            _items = items?.ToList() ?? new List<T>();
            InnerElement = TssDom.Div("tss-searchablelist");
            _searchRow = TssDom.Div("tss-searchablelist-searchrow");
            _searchBox = new SearchBox().SearchAsYouType().WS();
            _searchBox.OnSearch((s, term) => Refresh());
            _searchRow.appendChild(_searchBox.Render());
            _list = TssDom.Div("tss-searchablelist-items");
            if (columns != null && columns.Length > 0)
            {
                _list.style.display = "grid";
                TssDom.Css(_list, "grid-template-columns", string.Join(" ", columns.Select(c => c.ToString())));
            }
            InnerElement.appendChild(_searchRow);
            InnerElement.appendChild(_list);
            Refresh();
        }

        public IReadOnlyList<T> Items => _items;

        public SearchableList<T> WithNoResultsMessage(Func<IComponent> noResults) { _noResults = noResults; Refresh(); return this; }
        public SearchableList<T> CaptureSearchBox(out SearchBox searchBox) { searchBox = _searchBox; return this; }
        public SearchableList<T> BeforeSearchBox(params IComponent[] components) { foreach (var c in components.Reverse()) _searchRow.insertBefore(c.Render(), _searchRow.firstChild); return this; }
        public SearchableList<T> AfterSearchBox(params IComponent[] components) { foreach (var c in components) _searchRow.appendChild(c.Render()); return this; }
        public SearchableList<T> SearchBoxNoBorder() { _searchBox.Render().classList.add("tss-searchbox-noborder"); return this; }
        public SearchableList<T> NoSearchBox() { _searchRow.style.display = "none"; return this; }

        public void Refresh()
        {
            TssDom.ClearChildren(_list);
            var term = _searchBox.Text ?? "";
            var shown = 0;
            foreach (var i in _items)
            {
                if (string.IsNullOrWhiteSpace(term) || i.IsMatch(term))
                {
                    _list.appendChild(i.Render().Render());
                    shown++;
                }
            }
            if (shown == 0 && _noResults != null) _list.appendChild(_noResults().Render());
        }
    }
}
