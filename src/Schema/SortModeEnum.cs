/*
 * Sort orders exchanged by name in JSON and numbered 0 to 27 in the order listed, so
 * ApproximateCount is the default. The last three reuse earlier numbers: NewestAdded and
 * NewestCreated equal ByCreationTimeNewestFirst, and Relevant equals Normal. Code comparing these
 * values cannot tell the names apart, and a switch may have a case for only one name of each pair.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Mosaik.Schema
{
    /// <summary>How search results are ordered.</summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum SortModeEnum
    {
        ApproximateCount,
        Boosted,
        ByCreationTimeNewestFirst,
        ByCreationTimeOldestFirst,
        ByInterestLevel,
        ByNodeSimilarity,
        Connectivity,
        CosineSimilarity,
        Date,
        Descending,
        Distance,
        ElasticScore_Desc,
        Experiment,
        FAVORITES,
        Modified,
        MostRecentFirst,
        Newest,
        Normal,
        NormalButSimilarityFirst,
        PROBABILITY,
        QueryScore,
        RECENT_BASIC,
        Recent,
        Relevance,
        SortOrderEdge,
        SortQuery,
        Timestamp,
        Unsorted,
        // The same orders under the names that EmbeddedSearchArea's sort menu uses.
        NewestAdded = ByCreationTimeNewestFirst,
        NewestCreated = ByCreationTimeNewestFirst,
        Relevant = Normal,
    }
}
