using UID;

namespace Mosaik.Schema
{
    /// <summary>A node an AI answer cites, and the page of it when it is a document.</summary>
    public class ChatAI_Reference
    {
        public UID128 UID { get; set; }
        public int Page { get; set; }
    }
}
