using UID;

namespace Mosaik.Schema
{
    /// <summary>Ranks results by likeness to some nodes (or a query) and unlikeness to others.</summary>
    public class SimilarityRanking
    {
        public UID128[] SimilarTo { get; set; }
        public UID128[] NotSimilarTo { get; set; }
        public string SimilarQuery { get; set; }
        public string NotSimilarQuery { get; set; }

        public SimilarityRanking WithSimilarTo(params UID128[] uids)
        {
            SimilarTo = uids;
            return this;
        }

        /// <summary>Ranks by likeness to the nodes a graph query gives (sent as the query itself).</summary>
        public object SimilarToQuery { get; set; }

        public SimilarityRanking WithSimilarTo(Mosaik.API.Query query)
        {
            SimilarToQuery = query;
            return this;
        }
    }
}
