using System.Collections.Generic;

namespace Mosaik.Schema
{
    /// <summary>Counts of a search: total hits and hits per node type.</summary>
    public class SearchStats
    {
        public int TotalCount { get; set; }
        public Dictionary<string, int> CountPerType { get; set; } = new Dictionary<string, int>();
        public double ElapsedMilliseconds { get; set; }
    }
}
