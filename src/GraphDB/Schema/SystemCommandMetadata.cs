/*
 * Records a SystemCommandType under JSON key T; unlike the other command metadata classes, this
 * one is not sealed.
 */
using Newtonsoft.Json;

namespace GraphDB.Schema
{
    public class SystemCommandMetadata : ICommandMetadata
    {
        [JsonProperty("T")]
        [JsonPropertyName("T")]
        public SystemCommandType SystemCommandType { get; set; }
    }
}
