namespace Mosaik.Schema
{
    /// <summary>How long the clipboard history keeps its entries.</summary>
    public enum ClipboardRetention
    {
        Until_4_weeks_of_inactivity,
    }
}
