/*
 * Carried by name in JSON; this Personal is a different type from PlanType.Personal, so the two
 * cannot be compared directly.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Mosaik.Schema
{
    /// <summary>The kinds of paid plan.</summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum PriceType
    {
        Personal,
        Professional,
        Teams,
        Student
    }
}
