using Tesserae;

using Mosaik;
using Mosaik.FrontEnd.Components;
using Mosaik.API;
using Mosaik.Helpers;
using Mosaik.FrontEnd.Desktop;
using Mosaik.Schema;

namespace Mosaik
{
    public static partial class App
    {
        /// <summary>Code for the left sidebar used in the web UI</summary>
        public static partial class Sidebar
        {
            /// <summary>Events that apply only to the desktop version</summary>
            static void DesktopControls(SettingSaver<UserPreferencesShared> settingSaver)
            {
                // only in the desktop version
                if (!ElectronBridge.IsHosted) return;
                
            }
        }
    }
}
