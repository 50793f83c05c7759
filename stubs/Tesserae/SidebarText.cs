// Stand-in for the Tesserae UI library: a text line in the sidebar.
using static H5.Core.dom;

namespace Tesserae
{
    public class SidebarText : ISidebarItem
    {
        private readonly HTMLElement _el;

        public SidebarText(string identifier, string text)
        {
            Identifier = identifier ?? "";
            _el = TssDom.Div("tss-sidebar-text");
            _el.textContent = text ?? "";
        }

        public string Identifier { get; }
        public bool IsSelected { get; set; }
        public HTMLElement Render() => _el;
    }
}
