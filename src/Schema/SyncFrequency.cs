using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Mosaik.Schema
{
    /// <summary>How often a feed is fetched.</summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum SyncFrequency
    {
        Every5minutes,
        Every15minutes,
        Every30minutes,
        Hourly,
    }
}
