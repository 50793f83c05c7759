/*
 * Stores a folder path for an open-folder command, written to JSON under key F.
 */
using Newtonsoft.Json;

namespace GraphDB.Schema
{
    public sealed class OpenFolderCommandMetadata : ICommandMetadata
    {
        [JsonProperty("F")]
        [JsonPropertyName("F")]
        public string Path { get; set; }
    }
}
