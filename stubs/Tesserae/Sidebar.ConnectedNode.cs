// Stand-in for the Tesserae UI library: the sidebar's links seen as one node, so that all of them
// can be refreshed at once (their counts and states are read again).
using System.Linq;

namespace Tesserae
{
    public partial class Sidebar
    {
        public SidebarLinks ConnectedNode => new SidebarLinks(this);
    }

    public sealed class SidebarLinks
    {
        private readonly Sidebar _sidebar;
        internal SidebarLinks(Sidebar sidebar) { _sidebar = sidebar; }

        public void RefreshAllLinks()
        {
            foreach (var item in _sidebar.Items.ToArray())
            {
                if (item is IDefer defer) defer.Refresh();
            }
        }
    }
}
