using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Mosaik.Schema
{
    /// <summary>The kinds of search index over node fields: full text, or vectors (embeddings) of sentences.</summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum IndexTypes
    {
        TextIndex,
        SentenceEmbeddingsIndex
    }
}
