namespace Mosaik.Schema
{
    public enum FacetDisplayOptions
    {
        Collapsible,
        FULL_DISPLAY,
        NameAndCount,
        NoFacets,
        None,
        Nothing,
        RenderFacets,
        ShowFacets,
        SingleSelect,
        WithFacets,
    }
}
