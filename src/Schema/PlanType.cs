/*
 * Written as member names in JSON; Free is first, so an unset value reads as Free.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Mosaik.Schema
{
    /// <summary>The user's plan.</summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum PlanType
    {
        Free,
        Personal,
        Weekly,
        Monthly,
        Yearly,
        Lifetime,
    }
}
