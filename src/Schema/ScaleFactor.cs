using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Mosaik.Schema
{
    /// <summary>The interface text size the user chose.</summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum ScaleFactor
    {
        Normal,
        Tiny,
        Smaller,
        Small,
        Large,
        Larger
    }
}
