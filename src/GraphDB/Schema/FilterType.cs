/*
 * Lists the filter kinds; ByChildFilters refers to nested filters by name.
 */
namespace GraphDB.Schema
{
    public enum FilterType
    {
        BySource,
        ByNodeType,
        ByFileType,
        ByRelatedTo,
        ByFiles,
        ByPeriod,
        ByChildFilters,
    }
}
