using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Mosaik.Schema
{
    /// <summary>How hard file contents are extracted in a time slot of the week.</summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum IndexingSpeed
    {
        Paused,
        Balanced,
        Performance
    }
}
