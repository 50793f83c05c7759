// Stand-in for the Tesserae UI library: an entry of the Sidebar (button, nav group, commands, text).
using static H5.Core.dom;

namespace Tesserae
{
    public interface ISidebarItem : IComponent
    {
        string Identifier { get; }
        bool IsSelected { get; set; }
    }
}
