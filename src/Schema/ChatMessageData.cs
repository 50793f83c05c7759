using System;
using UID;

namespace Mosaik.Schema
{
    /// <summary>A message of a chat channel: who sent it, when, its text or HTML, its source and a link to it outside.</summary>
    public class ChatMessageData
    {
        public UID128 UID { get; set; }
        public UID128 SenderUID { get; set; }
        public DateTimeOffset Timestamp { get; set; }
        public string Text { get; set; }
        public string HTML { get; set; }
        public string Source { get; set; }
        public string ExternalLink { get; set; }
    }
}
