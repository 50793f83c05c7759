using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Mosaik.Schema
{
    [JsonConverter(typeof(StringEnumConverter))]
    public enum ExtractionPauseType
    {
        AUTO_CALL_ACTIVE,
        BATTERY_SAVING,
        CHARGER_NOT_CONNECTED,
        MANUAL_COMPLETELLY,
        MANUAL_UNTIL_SCHEDULED_DATE,
        SPECIAL_CASE,
        Unknown,
    }
}
