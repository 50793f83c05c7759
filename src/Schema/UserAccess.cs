using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Mosaik.Schema
{
    /// <summary>What the signed-in user may do with a shared item. The views name the same two
    /// levels differently (Accessible/Read, Own/Write/Owner), so the names share values.</summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum UserAccess
    {
        Accessible = 0,
        Read = Accessible,
        Write = 1,
        Own = Write,
        Owner = Write
    }
}
