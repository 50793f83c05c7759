using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Mosaik.Schema
{
    /// <summary>The state of the language model runner the AI assistant uses.</summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum ChatAIModelRunnerState
    {
        NotConnected,
        NotRunning,
        ModelNotDownloaded,
        IncorrectSecret,
        Ready
    }
}
