using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Mosaik.Schema
{
    /// <summary>The user's answer to an invitation.</summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum CalendarEventAttendanceTypes
    {
        Accept,
        Tentative,
        Decline,
    }
}
