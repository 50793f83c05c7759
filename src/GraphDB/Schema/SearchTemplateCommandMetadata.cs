/*
 * Holds a URL template and a provider name for a search command, serialized under short JSON keys.
 */
using Newtonsoft.Json;

namespace GraphDB.Schema
{
    public sealed class SearchTemplateCommandMetadata : ICommandMetadata
    {
        [JsonProperty("U")]
        [JsonPropertyName("U")]
        public string UrlTemplate { get; set; }

        [JsonProperty("N")]
        [JsonPropertyName("N")]
        public string Provider { get; set; }

        /// <summary>
        /// MapCommandIcon.GetForProvider switches on this value to pick the command's icon.
        /// </summary>
        [JsonProperty("K")]
        [JsonPropertyName("K")]
        public KnownSearchProviders KnownProvider { get; set; }
    }
}
