/*
 * Asks the server which indexes exist and pauses or resumes its content extraction.
 */
using System.Threading.Tasks;
using Mosaik.Helpers;
using Mosaik.Schema;

namespace Mosaik.API
{
    /// <summary>The workspace's indexes and its content extraction.</summary>
    public static class Indexes
    {
        /// <summary>
        /// The enum name is the path segment; a null answer becomes an empty array.
        /// </summary>
        public static async Task<IndexInfo[]> OfType(IndexTypes type) => await REQ.New("indexes", type.ToString()).GetAsync<IndexInfo[]>() ?? new IndexInfo[0];
        /// <summary>The similarity (vector) indexes over nodes of the type.</summary>
        public static async Task<IndexInfo[]> AvailableSimilarityIndicesFor(string nodeType) => await REQ.New("indexes", "similarity", nodeType).GetAsync<IndexInfo[]>() ?? new IndexInfo[0];
        /// <summary>
        /// minutes goes in the query string.
        /// </summary>
        public static Task PauseExtraction(int minutes) => REQ.New("indexes", "extraction", "pause").WithParameter("minutes", minutes).PostAsync();
        public static Task ResumeExtraction() => REQ.New("indexes", "extraction", "resume").PostAsync();
    }
}
