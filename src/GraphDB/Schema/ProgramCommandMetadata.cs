/*
 * Describes a program entry for a command, written to JSON by Newtonsoft under one-letter keys.
 */
using Newtonsoft.Json;
using UID;

namespace GraphDB.Schema
{
    public sealed class ProgramCommandMetadata : ICommandMetadata
    {
        [JsonProperty("N")]
        [JsonPropertyName("N")]
        public string Name { get; set; }

        [JsonProperty("P")]
        [JsonPropertyName("P")]
        public string FullPath { get; set; }

        [JsonProperty("W")]
        [JsonPropertyName("W")]
        public string ParentDirectory { get; set; }

        [JsonProperty("A")]
        [JsonPropertyName("A")]
        public string Arguments { get; set; }

        /// <summary>
        /// Refers to the program's icon by a UID128 rather than holding image data inline.
        /// </summary>
        [JsonProperty("I")]
        [JsonPropertyName("I")]
        public UID128 IconBlobUID { get; set; }

        [JsonProperty("T")]
        [JsonPropertyName("T")]
        public ProgramType ProgramType { get; set; }
    }
}
