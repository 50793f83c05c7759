namespace Mosaik.Schema
{
    /// <summary>Tags the search box puts on its list entries.</summary>
    public static class SearchTags
    {
        /// <summary>The entry stands for the typed text itself, not for a node found by it: it filters by the node's id.</summary>
        public const string MOCK_QUERY_TEXT = "mock-query-text";
    }
}
