/*
 * Repeat intervals carried by name in JSON; Daily is first, so it is the default.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Mosaik.Schema
{
    [JsonConverter(typeof(StringEnumConverter))]
    public enum RecurrencePatternType
    {
        Daily,
        Weekly,
        Monthly,
        Yearly,
    }
}
