namespace Mosaik.Schema
{
    /// <summary>One value of a facet: the value (a node type, a field value, a related node's UID, a time bucket) and how many hits have it.</summary>
    public class FacetValue
    {
        public string Value { get; set; }
        public int Count { get; set; }
        public bool Active { get; set; }
    }
}
