using System.Threading.Tasks;
using Mosaik.Helpers;
using Mosaik.Schema;
using UID;

namespace Mosaik.API
{
    /// <summary>Messages of chat channels (imported chats).</summary>
    public static class ChatMessages
    {
        public sealed class MessageContext
        {
            public Node Message { get; set; }
            public Node[] PreviousMessages { get; set; } = new Node[0];
            public Node[] NextMessages { get; set; } = new Node[0];
        }

        /// <summary>Up to maxPrevious messages before and maxNext after the message in its channel.</summary>
        public static Task<MessageContext> GetMessageContext(UID128 messageUID, int maxPrevious, int maxNext)
            => REQ.New("chat-messages", messageUID, "context").WithParameter("previous", maxPrevious).WithParameter("next", maxNext).GetAsync<MessageContext>();
    }
}
