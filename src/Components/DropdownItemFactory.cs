/*
 * Builds Tesserae dropdown items whose content is a row made of an optional language flag, an
 * optional icon and a text label. Create checks the text and falls back to it for the
 * selected-state text. It then calls GetDropdownItemContent twice, so each item has one rendering
 * in the open list and one shown once it is selected.
 */
using System;
using System.Collections.Generic;
using static H5.Core.dom;
using Tesserae;
using static Tesserae.UI;

namespace Mosaik.Components
{
    public static class DropdownItemFactory
    {
        public static Dropdown.Item Create(Language? language, UIcons? icon, string text, string selectedText = null, string title = null)
        {
            if (string.IsNullOrWhiteSpace(text))
            {
                throw new ArgumentNullException(nameof(text));
            }

            // An empty or whitespace selectedText makes the selected rendering reuse the list
            // text.
            if (string.IsNullOrWhiteSpace(selectedText))
            {
                selectedText = text;
            }

            return new Dropdown.Item(
                GetDropdownItemContent(language, icon, text, title),
                GetDropdownItemContent(language, icon, selectedText, title)
            );
        }

        private static Raw GetDropdownItemContent(Language? language, UIcons? icon, string text, string title)
        {
            // Children are added in a fixed order (flag, then icon, then label), each wrapped in a
            // span with the same left margin class.
            var items = new List<HTMLElement>();

            if (language != null)
            {
                var flag = Languages.GetFlag(language.Value);
                var flagWrapper = Span(_("ml-2"), flag);
                items.Add(flagWrapper);
            }

            if (icon != null)
            {
                var i = Icon(icon.Value);
                var iconWrapper = Span(_("ml-2"), i.Render());
                items.Add(iconWrapper);
            }

            var label = Span(_("ml-2", text: text));
            items.Add(label);
            var itemContent = Span(_(), items.ToArray());

            // A null title makes the hover title the label text. An empty title string is kept as
            // is, because ?? only replaces null.
            itemContent.title = title ?? text;

            return Raw(itemContent);
        }
    }
}
