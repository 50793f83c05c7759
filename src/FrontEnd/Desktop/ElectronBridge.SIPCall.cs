using H5;

namespace Mosaik.FrontEnd.Desktop
{
    public static partial class ElectronBridge
    {
        /// <summary>Hands a payload over to the desktop shell (e.g. open its preferences, or that a dialog was closed); in the browser there is no shell.</summary>
        public static void SIPCall(HandOverPayload payload)
        {
            if (IsRunningOnElectron())
                Script.Write("window.ipcRenderer.send('sip-call', {0});", payload.Data);
        }

        /// <summary>Captures the main window or the command bar window.</summary>
        internal static void CaptureWindow(bool captureMain, bool copyAfter = true)
        {
            if (IsRunningOnElectron())
                Script.Write("window.ipcRenderer.send({0} ? 'capture-window' : 'capture-command-bar-window', {1});", captureMain, copyAfter);
            else throw new System.NotSupportedException();
        }
    }
}
