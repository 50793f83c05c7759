namespace Mosaik.Schema
{
    /// <summary>Whether the desktop app keeps a history of the clipboard.</summary>
    public class ClipboardOptions
    {
        public bool Enabled { get; set; }
        public ClipboardRetention Retention { get; set; }
    }
}
