using UID;

namespace Mosaik.Schema
{
    /// <summary>A saved search that an app or command runs: its query, node types, related nodes and how facets show.</summary>
    public class SearchTrigger
    {
        public string SearchId { get; set; }
        public string Query { get; set; }
        public string[] NodeTypes { get; set; }
        /// <summary>Nodes the results must be related to.</summary>
        public UID128[] RelatedFacet { get; set; }
        public FacetDisplayOptions FacetDisplayType { get; set; }
        /// <summary>The query as it was being typed when the search was saved.</summary>
        public TypedSearchQuery TypedQuery { get; set; }

        public class TypedSearchQuery
        {
            public SearchRequest Result { get; set; }
        }
    }
}
