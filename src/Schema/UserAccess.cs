using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Mosaik.Schema
{
    /// <summary>What the signed-in user may do with a shared item.</summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum UserAccess
    {
        Accessible,
        Read,
        Write,
        Own,
        Owner
    }
}
