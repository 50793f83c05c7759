/*
 * Stores a task UID and an email string for a send-email command, under the JSON keys T and E.
 */
using Newtonsoft.Json;
using UID;

namespace GraphDB.Schema
{
    public sealed class SendEmailCommandMetadata : ICommandMetadata
    {
        [JsonProperty("T")]
        [JsonPropertyName("T")]
        public UID128 TaskUID { get; set; }

        [JsonProperty("E")]
        [JsonPropertyName("E")]
        public string Email { get; set; }
    }
}
