using System;
using System.Collections.Generic;
using Mosaik.Schema;

namespace Mosaik.Components.Data;

/// <summary>Maps a stored on-device model path (the download URL or the local file it was saved to) back to its model.</summary>
public static class LlamaModelHelper
{
    private static readonly Dictionary<string, AIModel> ModelByFileName = new(StringComparer.OrdinalIgnoreCase)
    {
        ["llama-2-7b.gguf"] = AIModel.LLama2GpuMetaSevenChatQ3KM,
        ["llama-2-13b.gguf"] = AIModel.LLama2GpuMetaThirteenChatQ3KM,
        ["llama-2-70b.gguf"] = AIModel.LLama2GpuMetaSeventyChatQ3KM,
        ["mistral-7b.gguf"] = AIModel.MistralGpuSevenInstructQ3KM,
        ["mistrallite-7b.gguf"] = AIModel.MistralGpuLiteSevenQ3KM,
        ["mixtral-8x7b.gguf"] = AIModel.MistralGpuSmallQ3KM,
        ["phi-2b.gguf"] = AIModel.PhiWindowsQuentin2FP16BIN,
        ["llama-3-8b.gguf"] = AIModel.LLama3GpuMetaEightInstructFP16GGUF,
        ["llama-3-70b.gguf"] = AIModel.LLama3GpuMetaSeventyInstructFP16GGUF,
    };

    /// <summary>The model whose file the path names, or null for an unknown file.</summary>
    public static AIModel? AIModelFromPath(string path)
    {
        if (string.IsNullOrWhiteSpace(path)) return null;
        var fileName = path.Substring(path.LastIndexOfAny(new[] { '/', '\\' }) + 1);
        return ModelByFileName.TryGetValue(fileName, out var model) ? model : null;
    }
}
