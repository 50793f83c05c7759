using System.Collections.Generic;

namespace Mosaik.Schema
{
    /// <summary>The text typed for a search and, once the server has parsed it, its tokens.</summary>
    public class SearchQuery
    {
        public string Value { get; set; }
        public List<QueryToken> Tokens { get; set; }
    }
}
