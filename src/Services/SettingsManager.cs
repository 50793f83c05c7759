using Tesserae;

namespace Mosaik
{
    /// <summary>Reacts to workspace-wide setting changes announced by the server.</summary>
    public static class SettingsManager
    {
        private static double _pending;

        /// <summary>Reloads the interface settings (and the sidebar built from them); bursts of notices cause one reload.</summary>
        public static void NotifyExtraUIUpdate()
        {
            H5.Core.dom.window.clearTimeout(_pending);
            _pending = H5.Core.dom.window.setTimeout(_ => App.RefreshUISettings(true, false, false).FireAndForget(), 500);
        }
    }
}
