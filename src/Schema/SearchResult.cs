using Tesserae;
using UID;

namespace Mosaik.Schema
{
    /// <summary>
    /// One page of search results as the server answers it. Count and ProCount travel as text;
    /// Request is the request as the server parsed it (with the query tokens).
    /// </summary>
    public class SearchResult
    {
        public ReadOnlyArray<SearchHit> Results { get; set; } = new ReadOnlyArray<SearchHit>();
        public string Count { get; set; } = "0";
        /// <summary>Matches hidden by the free plan.</summary>
        public string ProCount { get; set; } = "0";
        public SearchStats Stats { get; set; }
        public SearchRequest Request { get; set; }
        /// <summary>A regular expression that matches the query terms in result text.</summary>
        public string Highlight { get; set; }
        /// <summary>The id of the server's cached result set, handed back for later pages.</summary>
        public UID128 QueryCache { get; set; }
        public UID128 SearchQueryUID { get; set; }
        public bool Incomplete { get; set; }
        public bool StillIndexing { get; set; }
    }
}
