using UID;

namespace Mosaik.Schema
{
    /// <summary>A named set of facets the user saved; Json holds the SavedFacets.</summary>
    public class SavedFacet
    {
        public UID128 UID { get; set; }
        public string Name { get; set; }
        public string Json { get; set; }
    }
}
