namespace Mosaik.Schema
{
    /// <summary>A time range on one time field; From and To are ISO 8601 text.</summary>
    public class TimeFacet
    {
        public string From { get; set; }
        public string To { get; set; }
        /// <summary>Applied before the search as a hidden filter, not shown as a chosen facet.</summary>
        public bool ApplyBefore { get; set; }
    }
}
