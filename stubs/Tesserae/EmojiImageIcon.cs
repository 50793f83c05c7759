// Stand-in for the Tesserae UI library: an emoji character used as a sidebar icon.
using static H5.Core.dom;

namespace Tesserae
{
    public sealed class EmojiImageIcon : ISidebarIcon
    {
        private readonly HTMLElement _el;

        public EmojiImageIcon(string emojiAsUnicode)
        {
            _el = TssDom.Span("tss-sidebar-icon tss-sidebar-emoji-icon");
            _el.textContent = emojiAsUnicode ?? "";
        }

        public HTMLElement Render() => _el;
    }
}
