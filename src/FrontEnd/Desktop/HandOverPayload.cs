namespace Mosaik.FrontEnd.Desktop
{
    /// <summary>What the front end hands over to the desktop shell with ElectronBridge.SIPCall.</summary>
    public sealed class HandOverPayload
    {
        public int Data { get; set; }
    }
}
