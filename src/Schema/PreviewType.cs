using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Mosaik.Schema
{
    /// <summary>Which rendered preview the server has of a file.</summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum PreviewType
    {
        None,
        PDF,
        HTML,
    }
}
