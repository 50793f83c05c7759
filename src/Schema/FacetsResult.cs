using System.Collections.Generic;

namespace Mosaik.Schema
{
    /// <summary>The facets of a search, keyed like the request's facets ("Type", "NodeType.Field", "Related.NodeType", time fields).</summary>
    public class FacetsResult
    {
        /// <summary>Facets that could still narrow the results.</summary>
        public Dictionary<string, FacetGroup> Facets { get; set; } = new Dictionary<string, FacetGroup>();
        /// <summary>Facets the request already applies.</summary>
        public Dictionary<string, FacetGroup> ActiveFacets { get; set; } = new Dictionary<string, FacetGroup>();
        public SearchStats Stats { get; set; }
    }
}
