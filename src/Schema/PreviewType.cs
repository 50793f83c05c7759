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

    /// <summary>The preview answers under the names the file renderer gives them.</summary>
    public static class PreviewStatus
    {
        /// <summary>The server has no rendered copy of the file.</summary>
        public const PreviewType NoLiveCopy = PreviewType.None;
    }
}
