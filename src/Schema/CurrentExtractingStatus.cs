using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Mosaik.Schema
{
    /// <summary>What the desktop content extractor is doing.</summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum CurrentExtractingStatus
    {
        Completed,
        Pausable,
        Paused,
        Finishing,
        SendingTermination,
        TerminationRequested
    }
}
