using static H5.Core.dom;

namespace Mosaik.FrontEnd.Desktop
{
    public static partial class ElectronBridge
    {
        /// <summary>Hides the mouse pointer while the keyboard moves through a list; it comes back with ShowCursor.</summary>
        public static void HideCursor()
        {
            if (document.body != null) document.body.style.cursor = "none";
        }

        public static void ShowCursor()
        {
            if (document.body != null) document.body.style.cursor = "";
        }
    }
}
