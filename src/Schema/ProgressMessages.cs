using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Mosaik.Schema
{
    /// <summary>Long-running jobs that report progress over the websocket ("&lt;job&gt;|&lt;message&gt;").</summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum ProgressMessages
    {
        ModelDownload,
        SCRCPY_STARTING
    }
}
