namespace Mosaik.Schema
{
    /// <summary>
    /// Keeps results whose field (the facet key, "NodeType.Field") holds Value; inverted, drops them.
    /// KeepOtherTypes keeps nodes of types that do not have the field.
    /// </summary>
    public class ValueFacet
    {
        public string Value { get; set; }
        public bool KeepOtherTypes { get; set; }
        public bool InvertedBehaviour { get; set; }
        public bool ApplyBefore { get; set; }
    }
}
