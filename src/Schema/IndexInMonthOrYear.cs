using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Mosaik.Schema
{
    /// <summary>Which weekday of the month or year a relative recurrence repeats on.</summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum IndexInMonthOrYear
    {
        First,
        Second,
        Third,
        Fourth,
        Last,
    }
}
