/*
 * Carries a UID128 and an image string for a chat AI command, serialized under the short JSON keys
 * U and I.
 */
using Newtonsoft.Json;
using UID;

namespace GraphDB.Schema
{
    public sealed class ChatAICommandMetadata : ICommandMetadata
    {
        [JsonProperty("U")]
        [JsonPropertyName("U")]
        public UID128 UID { get; set; }

        [JsonProperty("I")]
        [JsonPropertyName("I")]
        public string Image { get; set; }
    }
}
