using System;
using UID;

namespace Mosaik.Schema
{
    /// <summary>An AI chat: its name, when it started, its assistant and the nodes it is about.</summary>
    public class ChatMetadata
    {
        public UID128 UID { get; set; }
        public string Name { get; set; }
        public DateTimeOffset Time { get; set; }
        public AIAssistantTemplate AIAssistantTemplate { get; set; }
        public UID128[] ChattingAbout { get; set; }
    }
}
