/*
 * Builds a grid of icon buttons, one for each name returned by FontAwesome.GetPossibleIcons(),
 * inside a searchable list given three 1.fr() sizes. Each entry shows a shortened label but passes
 * its full icon name to the selection callback when clicked.
 */
using System;
using System.Linq;
using Mosaik.Helpers.JS;
using Tesserae;
using static Tesserae.UI;

namespace Mosaik.Components
{
    public class FontAwesomeSelector : IComponent
    {
        private readonly IComponent _container;

        public FontAwesomeSelector(Action<string> onSelect, string color = "")
        {
            _container = SearchableList(
                    FontAwesome.GetPossibleIcons()
                        .Select(i => new SearchableIcon(i, color, onSelect))
                        .ToArray(),
                    1.fr(),
                    1.fr(),
                    1.fr())
                .Class("icons-grid");
        }

        public H5.Core.dom.HTMLElement Render() => _container.Render();

        public class SearchableIcon : ISearchableItem
        {
            private readonly string _icon;
            private readonly IComponent _rendered;

            public SearchableIcon(string icon, string color, Action<string> onClick)
            {
                _icon = icon;

                // Replace strips every "fa-" occurrence, so "fa-arrow-left" is labelled
                // "arrow-left" while _icon keeps the full name.
                var name = icon.Replace("fa-", "");
                _rendered = Button(name)
                    .NoMinSize()
                    .NoPadding()
                    .NoMargin()
                    .H(32)
                    .WS()
                    .TextLeft()
                    .Ellipsis()
                    .SetIcon("fal " + icon + " tss-fontsize-medium tss-fontcolor-default", color)
                    .Tooltip(name)
                    .OnClick(() => onClick(_icon));
            }

            public bool IsMatch(string searchTerm)
            {
                // Only the search term is lowercased, so an empty term matches every icon, and a
                // null term would throw.
                return _icon.Contains(searchTerm.ToLower());
            }

            public IComponent Render() => _rendered;
        }
    }
}
