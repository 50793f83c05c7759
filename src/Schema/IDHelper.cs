using UID;

namespace Mosaik.Schema
{
    /// <summary>Fixed ids of entries the client makes itself, that no node of the graph has.</summary>
    public static class IDHelper
    {
        /// <summary>The clipboard's own entry among search results (what was copied last).</summary>
        public static readonly UID128 SearchClipboard = new UID128("SearchClipboardEntry00");

        /// <summary>An entry of the search box list that stands for no node ("Search for ...", notices).</summary>
        public static readonly UID128 SearchAutocompleteEmptyEntry = new UID128("SearchAutocompleteEmpt");
    }
}
