/*
 * Builds an emoji picker. Every value of the Emoji enum becomes a small icon button in a
 * searchable list, and clicking one passes that value to a callback. ShowAsTooltip wraps the
 * picker in a popup that closes itself after a pick. EmojiToSvg separately turns one emoji into
 * standalone SVG markup by reading the glyph that the icon font's CSS draws.
 */
using System;
using System.Linq;
using Tesserae;
using static H5.Core.dom;
using static Tesserae.UI;

namespace Mosaik.Components
{
    public class EmojiSelector: IComponent
    {
        private readonly IComponent _container;
        /// <summary>
        /// Reads the glyph from the computed content of the ::before pseudo-element of a hidden
        /// element that carries the emoji classes. The element is attached to the body first so
        /// that computed styles can resolve. The surrounding quotes returned by CSS are trimmed
        /// off.
        /// </summary>
        public static string EmojiToSvg(Emoji emoji)
        {
            var elem = I(_($"ec {emoji}"));
            elem.style.display = "none";
            document.body.appendChild(elem);
            CSSStyleDeclaration styles = window.getComputedStyle(elem, "::before");
            // The final Replace turns every single quote in the markup into a double quote,
            // including any inside the glyph text.
            return $"<?xml version='1.0' encoding='UTF-8'?><svg xmlns='http://www.w3.org/2000/svg' xmlns:xlink='http://www.w3.org/1999/xlink' viewBox='0 0 32 32' width='128' height='128'><style>.emoji {{font: bold 32px sans-serif;vertical-align: middle;text-anchor: middle;dominant-baseline: central;}}</style><text x='50%' y='50%' width='100%' class='emoji {emoji}'>{styles.content.Trim('\"', '\'')}</text></svg>"
                .Replace("'", "\"");
        }
        public EmojiSelector(Action<Emoji> onSelect)
        {
            _container = SearchableList(Enum.GetValues(typeof(Emoji)).Cast<Emoji>().Select(
                i => new SearchableIcon(i, onSelect)
            ).ToArray(), 1.fr())
                .SearchBox(sb => sb.Focus());
        }

        public class SearchableIcon : ISearchableItem
        {
            private readonly Emoji _icon;
            private readonly string _name;
            private readonly IComponent _rendered;

            public SearchableIcon(Emoji icon, Action<Emoji> onClick)
            {
                _icon = icon;
                _name = icon.ToString().Replace("ec-", "");
                _rendered = Button("")
                    .NoMinSize()
                    .NoPadding()
                    .NoMargin()
                    .H(32)
                    .W(32)
                    .SetIcon($"ec {icon} tss-fontsize-large tss-fontcolor-default")
                    .OnClick(() => onClick(_icon))
                    .Tooltip(_name);
            }
            
            public bool IsMatch(string searchTerm)
            {
                // Only the search term is lowercased. It is tested as a substring of the name with
                // the "ec-" prefix removed.
                return _name.Contains(searchTerm.ToLower());
            }

            public IComponent Render() => _rendered;
        }

        public static void ShowAsTooltip(HTMLElement hostElement, Action<Emoji> onChange)
        {
            // Tippy.ShowFor fills hide through its out parameter. The selection lambda reads it
            // only on a click, which comes after that assignment.
            Action hide = null;
            var emoji = new EmojiSelector((Emoji selected) =>
            {
                onChange(selected);
                hide();
            }).W(210).H(232);
            Tippy.ShowFor(hostElement, emoji.Render(), out hide, TooltipAnimation.None, TooltipPlacement.BottomStart, 0, 1000, 400, false, "emoji-picker", true);
        }
        public HTMLElement Render() => _container.Render();
    }
}
