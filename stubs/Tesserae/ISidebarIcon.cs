// Stand-in for the Tesserae UI library: the icon of a sidebar button (font icon, image or emoji).
using static H5.Core.dom;

namespace Tesserae
{
    public interface ISidebarIcon : IComponent
    {
    }

    internal sealed class FontSidebarIcon : ISidebarIcon
    {
        private readonly HTMLElement _el;
        public FontSidebarIcon(string cls) { _el = TssDom.El("i", "tss-sidebar-icon " + (cls ?? "")); }
        public HTMLElement Render() => _el;
    }
}
