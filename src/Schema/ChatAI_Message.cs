using System;
using System.Collections.Generic;
using UID;

namespace Mosaik.Schema
{
    /// <summary>
    /// One message of an AI chat. Author is the user (or their contact node) or the assistant;
    /// References maps the numbers cited in the text ("[1]") to the nodes they cite.
    /// </summary>
    public class ChatAI_Message
    {
        public UID128 UID { get; set; }
        public UID128 Author { get; set; }
        public string Text { get; set; }
        public DateTimeOffset Time { get; set; }
        /// <summary>The node this message is about, if any.</summary>
        public UID128 ChattingAbout { get; set; }
        public Dictionary<int, ChatAI_Reference> References { get; set; }
    }
}
