/*
 * Holds an edge read from JSON: To turns U and N into a UID-only target node reference, and
 * EdgeType exposes T.
 */
namespace Curiosity.Library
{
    using Newtonsoft.Json;

    public sealed class Edge
    {
        [JsonProperty]
        internal string N { get; set; }
        [JsonProperty]
        internal string U { get; set; }
        [JsonProperty]
        internal string T { get; set; }
        [JsonIgnore]
        public Node To => Node.UID(U, N);
        [JsonIgnore]
        public string EdgeType => T;
    }
}
