using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Mosaik.Schema
{
    /// <summary>The OpenAI models an assistant can use.</summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum ChatGPTModel
    {
        Gpt35Turbo,
        Gpt4,
        GPT4 = Gpt4
    }
}
