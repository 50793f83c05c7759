using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Mosaik.Schema
{
    /// <summary>Which events of a series a change or deletion applies to.</summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum CalendarEventRecurrentEventEditType
    {
        Single,
        JustThisEvent,
        FollowingAndThisEvent,
        EntireSeries,
    }
}
