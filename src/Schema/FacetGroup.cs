namespace Mosaik.Schema
{
    /// <summary>The values of one facet with their hit counts.</summary>
    public class FacetGroup
    {
        public FacetValue[] Facets { get; set; } = new FacetValue[0];
    }
}
