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

        /// <summary>The message as a _Message node holds it (Author, Text, HTML, Source, Url); null for no node.</summary>
        public static ChatMessageData FromNode(Node node) => node is null ? null : new ChatMessageData
        {
            UID = node.UID,
            SenderUID = node.GetUID128(_Message.Author),
            Timestamp = node.Timestamp,
            Text = node.GetString("Text"),
            HTML = node.GetString("HTML"),
            Source = node.GetString("Source"),
            ExternalLink = node.GetString(_Message.Url),
        };
    }
}
