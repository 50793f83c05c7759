// Stand-in for the Tesserae UI library: the icon of a sidebar button (font icon, image or emoji).
using static H5.Core.dom;

namespace Tesserae
{
    public interface ISidebarIcon
    {
        HTMLElement Render();
    }

    internal sealed class FontSidebarIcon : ISidebarIcon
    {
        private readonly string _cls;
        public FontSidebarIcon(string cls) { _cls = cls; }
        public HTMLElement Render() => TssDom.El("i", "tss-sidebar-icon " + (_cls ?? ""));
    }
}
