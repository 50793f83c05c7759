using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Mosaik.Schema
{
    /// <summary>How freely the assistant's model answers.</summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum AIAssistantTemperature
    {
        Precise,
        Normal,
        Balanced,
        Creative
    }
}
