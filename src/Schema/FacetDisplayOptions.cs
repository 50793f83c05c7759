using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Mosaik.Schema
{
    /// <summary>How a search area shows facets.</summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum FacetDisplayOptions
    {
        Collapsible,
        FULL_DISPLAY,
        NameAndCount,
        NoFacets,
        None,
        Nothing,
        WithFacets,
        // The same option under the names that other search areas use.
        RenderFacets = WithFacets,
        ShowFacets = WithFacets,
        SingleSelect,
    }
}
