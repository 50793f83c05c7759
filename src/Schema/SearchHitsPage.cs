/*
 * One page of search hits. Nothing here ties TotalCount or ProCount to the length of Results.
 */
using Mosaik.Schema;
using Tesserae;

namespace Mosaik.Helpers
{
    public class SearchHitsPage
    {
        public ReadOnlyArray<SearchHit> Results { get; set; }
        public int TotalCount { get; set; }
        public int ProCount { get; set; }
    }
}
