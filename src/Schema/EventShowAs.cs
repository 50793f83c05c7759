using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Mosaik.Schema
{
    /// <summary>How an event shows the attendee's time: busy, free, tentative or away.</summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum EventShowAs
    {
        BUSY,
        FREE,
        TENTATIVE,
        OOF
    }
}
