using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using UID;

namespace Mosaik.Schema
{
    /// <summary>A change to a node or edge, pushed over the websocket: what kind of entity, its type and UID.</summary>
    public class UpdateMessage
    {
        public EntityType EType { get; set; }
        public string Type { get; set; }
        public UID128 UID { get; set; }

        [JsonConverter(typeof(StringEnumConverter))]
        public enum EntityType
        {
            Node,
            Edge
        }
    }
}
