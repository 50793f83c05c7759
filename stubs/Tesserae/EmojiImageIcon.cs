// Stand-in for the Tesserae UI library: an emoji character used as a sidebar icon.
using static H5.Core.dom;

namespace Tesserae
{
    public sealed class EmojiImageIcon : ISidebarIcon
    {
        private readonly string _emoji;
        public EmojiImageIcon(string emojiAsUnicode) { _emoji = emojiAsUnicode; }

        public HTMLElement Render()
        {
            var s = TssDom.Span("tss-sidebar-icon tss-sidebar-emoji-icon");
            s.textContent = _emoji ?? "";
            return s;
        }
    }
}
