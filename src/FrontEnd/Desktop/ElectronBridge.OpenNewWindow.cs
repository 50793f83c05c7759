using static H5.Core.dom;

namespace Mosaik.FrontEnd.Desktop
{
    public static partial class ElectronBridge
    {
        /// <summary>
        /// Opens a link, by default in the browser. Without forceRefresh a link opened before reuses its
        /// tab (one tab per link) instead of adding another; forceRefresh always opens it anew.
        /// </summary>
        public static void OpenNewWindow(string url, bool openInBrowser = true, bool forceRefresh = false)
        {
            if (forceRefresh || IsRunningOnElectron())
            {
                OpenNewWindow(url, openInBrowser);
            }
            else
            {
                window.open(url, "link:" + url);
            }
        }
    }
}
