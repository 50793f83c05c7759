namespace Mosaik.Schema
{
    /// <summary>The desktop app's global keyboard shortcuts, as key expressions (e.g. "Control+Space").</summary>
    public class HotKeys
    {
        /// <summary>Opens the search box.</summary>
        public string Search { get; set; }
    }
}
