/*
 * Holds the stored details of an app command tied to a scheduled task. Each property is written to
 * JSON by Newtonsoft under a one-letter key, and those keys must stay the same for stored data to
 * read back.
 */
using GraphDB.Schema;
using Mosaik.Schema;
using Newtonsoft.Json;
using System;
using UID;

namespace GraphDB.Schema
{
    public sealed class AppCommandMetadata : ICommandMetadata
    {
        [JsonProperty("N")]
        [JsonPropertyName("N")]
        public string Name { get; set; }

        [JsonProperty("T")]
        [JsonPropertyName("T")]
        public ScheduledTaskType Type { get; set; }

        [JsonProperty("U")]
        [JsonPropertyName("U")]
        public UID128 TaskNodeUID { get; set; }

        [JsonProperty("S")]
        [JsonPropertyName("S")]
        public string TaskSpecifier { get; set; }

        [JsonProperty("M")]
        [JsonPropertyName("M")]
        public string Metadata { get; set; }
    }
}
