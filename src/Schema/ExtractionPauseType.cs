/*
 * Pause reasons, read and written in JSON as member names; Unknown comes first, so it is the zero
 * default.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Mosaik.Schema
{
    [JsonConverter(typeof(StringEnumConverter))]
    public enum ExtractionPauseType
    {
        Unknown,
        MANUAL_UNTIL_SCHEDULED_DATE,
        MANUAL_COMPLETELLY,
        CHARGER_NOT_CONNECTED,
        BATTERY_SAVING,
        AUTO_CALL_ACTIVE,
        SPECIAL_CASE,
    }
}
