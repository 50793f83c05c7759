using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Mosaik.Schema
{
    /// <summary>How a recurrence ends: never, on a date, or after a number of occurrences.</summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum RecurrenceEndType
    {
        No,
        DateUntill,
        NumberOfOccurrences
    }
}
