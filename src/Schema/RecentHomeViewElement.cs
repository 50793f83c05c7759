namespace Mosaik.Schema
{
    /// <summary>One panel of the home view as the user arranged it; Width is a CSS size (e.g. "140px"), null for an equal share.</summary>
    public class RecentHomeViewElement
    {
        public HomeViewElementType Type { get; set; }
        public bool Hidden { get; set; }
        public string Width { get; set; }
    }
}
