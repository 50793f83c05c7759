using System.Collections.Generic;

namespace Mosaik.Schema
{
    /// <summary>The chosen facets of a search, as saved or kept across searches.</summary>
    public class SavedFacets
    {
        public string[] TypeFacets { get; set; }
        public Dictionary<string, TimeFacet> TimeFacets { get; set; }
        /// <summary>Keyed by node type, without the "Related." prefix.</summary>
        public Dictionary<string, RelatedFacet[]> RelatedFacets { get; set; }
        public Dictionary<string, ValueFacet[]> ValueFacets { get; set; }
    }
}
