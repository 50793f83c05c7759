using UID;

namespace Mosaik.Schema
{
    /// <summary>An AI assistant: its name, picture, the prompts for chat and for answering from context, and its temperature.</summary>
    public class AIAssistantTemplate
    {
        public UID128 UID { get; set; }
        public string Name { get; set; }
        public string Image { get; set; }
        public string PromptChat { get; set; }
        public string PromptQA { get; set; }
        public AIAssistantTemperature Temperature { get; set; } = AIAssistantTemperature.Normal;
        public bool HasKnowledgeSources { get; set; }
    }
}
