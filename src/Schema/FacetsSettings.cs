namespace Mosaik.Schema
{
    /// <summary>Workspace-wide facet settings.</summary>
    public class FacetsSettings
    {
        /// <summary>Node types left out of searches unless asked for.</summary>
        public string[] DefaultIgnoreTypes { get; set; } = new string[0];
        /// <summary>Node types offered as related-node facets.</summary>
        public string[] DefaultRelatedFacets { get; set; } = new string[0];
        /// <summary>Node types whose views are recorded.</summary>
        public string[] SaveViewsOf { get; set; } = new string[0];
    }
}
