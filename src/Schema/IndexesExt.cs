/*
 * Gives a display name and icon for an index type. TextIndex gives "Text index" with the Search
 * icon, and SentenceEmbeddingsIndex gives "Sentence embeddings" with Sparkles. Any other member
 * gives its bare enum name and a null icon, which callers must handle.
 */
using Tesserae;

namespace Mosaik.Schema
{
    public static class IndexesExt
    {
        public static string GetIndexName(this IndexTypes type)
        {
            switch (type)
            {
                case IndexTypes.TextIndex: return "Text index";
                case IndexTypes.SentenceEmbeddingsIndex: return "Sentence embeddings";
                default: return type.ToString();
            }
        }

        public static UIcons? GetIndexIcon(this IndexTypes type)
        {
            switch (type)
            {
                case IndexTypes.TextIndex: return UIcons.Search;
                case IndexTypes.SentenceEmbeddingsIndex: return UIcons.Sparkles;
                default: return null;
            }
        }
    }
}
