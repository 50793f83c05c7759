using Mosaik.Schema;

namespace Mosaik.Helpers
{
    public class SearchHitsPage
    {
        public SearchHit[] Results { get; set; }
        public int TotalCount { get; set; }
        public int ProCount { get; set; }
    }
}
