using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Mosaik.Schema
{
    /// <summary>A role a user can have besides plain use.</summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum UserRole
    {
        User,
        Admin,
        Abbreviate,
    }
}
