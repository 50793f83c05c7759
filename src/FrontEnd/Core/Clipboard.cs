using Mosaik.FrontEnd.Desktop;

namespace Mosaik.FrontEnd.Core
{
    /// <summary>Copies text to the system clipboard, optionally telling the user.</summary>
    public static class Clipboard
    {
        public static void Copy(string text, bool showMessage = true, string customMessage = null)
            => ElectronBridge.CopyToClipboard(text, showMessage, customMessage);
    }
}
