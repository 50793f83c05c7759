/*
 * Migration progress, carried by name in JSON; Idle is the zero default.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Mosaik.Schema
{
    [JsonConverter(typeof(StringEnumConverter))]
    public enum MigrationState
    {
        Idle,
        Migrating,
        Done
    }
}
