/*
 * Lists the model choices. StringEnumConverter writes each one by name, so renaming a member
 * changes its JSON value while reordering members does not.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Mosaik.Schema
{
    /// <summary>The language models the AI assistant can run on.</summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum AIModel
    {
        ChatGptGpt35Turbo,
        ChatGptGpt4,
        LLama2GpuMetaSevenChatQ3KM,
        LLama2GpuMetaSeventyChatQ3KM,
        LLama2GpuMetaThirteenChatQ3KM,
        LLama3GpuMetaEightInstructFP16GGUF,
        LLama3GpuMetaSeventyInstructFP16GGUF,
        LLamaServer,
        MistralGpuLiteSevenQ3KM,
        MistralGpuSevenInstructQ3KM,
        MistralGpuSmallQ3KM,
        PhiWindowsQuentin2FP16BIN,
    }
}
