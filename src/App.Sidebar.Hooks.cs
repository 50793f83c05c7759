using System;

namespace Mosaik
{
    public static partial class App
    {
        public static partial class Sidebar
        {
            // Extension points of the main sidebar build: each runs with the sidebar and the shared
            // refresh list at its place in BuildAppSidebarContent; none is set by default.
            internal static Action<Tesserae.Sidebar, RefreshTracker> _actionAfterSidebarPins;
            internal static Action<Tesserae.Sidebar, RefreshTracker> _actionAfterSidebarMainNav;
            internal static Action<Tesserae.Sidebar, RefreshTracker> _actionAfterSidebarMainNavLoaded;
            internal static Action<Tesserae.Sidebar, RefreshTracker> _actionAfterSidebarFooterLoaded;
        }
    }
}
