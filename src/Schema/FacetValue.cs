namespace Mosaik.Schema
{
    /// <summary>
    /// One value of a facet: the value (a node type, a field value, a related node's UID, or a
    /// time range given by From and To as ISO 8601 text), how many hits have it, whether the
    /// request already applies it, and an optional label to show for it.
    /// </summary>
    public class FacetValue
    {
        public string Value { get; set; }
        public string Label { get; set; }
        public int Count { get; set; }
        public bool Active { get; set; }
        public string From { get; set; }
        public string To { get; set; }
    }
}
