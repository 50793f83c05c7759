using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Mosaik.Schema
{
    /// <summary>Complete: the query is final. Typing: the last token is still being typed.</summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum TokenMode
    {
        Complete,
        Typing
    }
}
