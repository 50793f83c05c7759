/*
 * Starts, lists and manages AI chats and assistants on the server. Every method is a single
 * request; those that start a chat answer its ChatMetadata. The optional assistant is added to the
 * query through WithAssistant. Node-based chats take one node or many, the single-node forms
 * sending a one-element array.
 */
using System.Threading.Tasks;
using Mosaik.Helpers;
using Mosaik.Schema;
using UID;

namespace Mosaik.API
{
    /// <summary>AI chats and assistants. Answers stream in on the socket (ChatAI messages).</summary>
    public static class ChatAI
    {
        /// <summary>
        /// The shape of GetModelRunnerState's answer.
        /// </summary>
        public sealed class ModelRunnerStatus
        {
            public ChatAIModelRunnerState State { get; set; }
        }

        /// <summary>
        /// A null assistant adds no parameter, so the request goes out without one.
        /// </summary>
        private static REQ WithAssistant(REQ req, UID128 assistantUID)
            => !UID128.IsNull(assistantUID) ? req.WithParameter("assistant", assistantUID) : req;

        public static Task<ChatMetadata> NewChat(UID128 assistantUID = null) => WithAssistant(REQ.New("chatai", "chats"), assistantUID).PostAsync<ChatMetadata>();

        /// <summary>A chat about the node(s).</summary>
        public static Task<ChatMetadata> NewChatWithNode(UID128 assistantUID = null, UID128 nodeUID = default) => NewChatWithNodes(assistantUID, new[] { nodeUID });
        /// <summary>
        /// The node ids are sent as the JSON body.
        /// </summary>
        public static Task<ChatMetadata> NewChatWithNodes(UID128 assistantUID, UID128[] nodeUIDs) => WithAssistant(REQ.New("chatai", "chats", "with-nodes"), assistantUID).WithBody(nodeUIDs).PostAsync<ChatMetadata>();

        /// <summary>A chat that runs the prompt on the node(s).</summary>
        public static Task<ChatMetadata> RunPromptOnNode(UID128 assistantUID, UID128 nodeUID, string prompt) => RunPromptOnNodes(assistantUID, new[] { nodeUID }, prompt);
        /// <summary>
        /// The body is an anonymous object, serialized with the property names Nodes and Prompt.
        /// </summary>
        public static Task<ChatMetadata> RunPromptOnNodes(UID128 assistantUID, UID128[] nodeUIDs, string prompt)
            => WithAssistant(REQ.New("chatai", "chats", "prompt-on-nodes"), assistantUID).WithBody(new { Nodes = nodeUIDs, Prompt = prompt }).PostAsync<ChatMetadata>();

        /// <summary>A chat that summarizes the node(s), titled title.</summary>
        public static Task<ChatMetadata> SummarizeNode(UID128 assistantUID, UID128 nodeUID, string title) => SummarizeNodes(assistantUID, new[] { nodeUID }, title);
        /// <summary>
        /// Same shape as RunPromptOnNodes, with Title in place of Prompt.
        /// </summary>
        public static Task<ChatMetadata> SummarizeNodes(UID128 assistantUID, UID128[] nodeUIDs, string title)
            => WithAssistant(REQ.New("chatai", "chats", "summarize"), assistantUID).WithBody(new { Nodes = nodeUIDs, Title = title }).PostAsync<ChatMetadata>();

        /// <summary>
        /// count and skip page through the chats; a null answer gives an empty array.
        /// </summary>
        public static async Task<ChatMetadata[]> ListChats(int count, int skip) => await REQ.New("chatai", "chats").WithParameter("count", count).WithParameter("skip", skip).GetAsync<ChatMetadata[]>() ?? new ChatMetadata[0];
        public static Task DeleteChat(UID128 chatUID) => REQ.New("chatai", "chats", chatUID).DeleteAsync();
        /// <summary>
        /// Sent without the progress bar.
        /// </summary>
        public static Task CancelChat(UID128 chatUID) => REQ.New("chatai", "chats", chatUID, "cancel").WithoutProgressBar().PostAsync();
        /// <summary>
        /// With a null assistant no parameter is sent.
        /// </summary>
        public static Task ChangeChatAssistant(UID128 chatUID, UID128 assistantUID) => WithAssistant(REQ.New("chatai", "chats", chatUID, "assistant"), assistantUID).PostAsync();

        public static async Task<ChatAI_Message[]> ListMessages(UID128 chatUID) => await REQ.New("chatai", "chats", chatUID, "messages").GetAsync<ChatAI_Message[]>() ?? new ChatAI_Message[0];

        /// <summary>Sends the user's message; answers its id. The reply streams in on the socket.</summary>
        public static Task<UID128> PostMessage(UID128 chatUID, string text, bool addToHistory = true, bool aiSearch = false)
            => REQ.New("chatai", "chats", chatUID, "messages").WithParameter("addToHistory", addToHistory).WithParameter("aiSearch", aiSearch).WithBody(text).WithoutProgressBar().PostAsync<UID128>();

        /// <summary>
        /// The draft request is the body; no progress bar is shown.
        /// </summary>
        public static Task GenerateEmail(UID128 chatUID, ChatAIDraftEmailRequest request) => REQ.New("chatai", "chats", chatUID, "draft-email").WithBody(request).WithoutProgressBar().PostAsync();

        public static async Task<AIAssistantTemplate[]> ListAssistants() => await REQ.New("chatai", "assistants").GetAsync<AIAssistantTemplate[]>() ?? new AIAssistantTemplate[0];
        /// <summary>
        /// Answers the template as the server returns it after adding.
        /// </summary>
        public static Task<AIAssistantTemplate> AddAssistant(AIAssistantTemplate template) => REQ.New("chatai", "assistants").WithBody(template).PostAsync<AIAssistantTemplate>();
        public static Task UpdateAssistant(UID128 assistantUID, AIAssistantTemplate template) => REQ.New("chatai", "assistants", assistantUID).WithBody(template).PutAsync();
        public static Task DeleteAssistant(UID128 assistantUID) => REQ.New("chatai", "assistants", assistantUID).DeleteAsync();
        /// <summary>The spaces whose contents the assistant answers from.</summary>
        public static Task SetKnowledgeSources(UID128 assistantUID, params UID128[] spaceUIDs) => REQ.New("chatai", "assistants", assistantUID, "sources").WithBody(spaceUIDs).PutAsync();
        /// <summary>
        /// The assistant id is the path segment after default.
        /// </summary>
        public static Task SetDefaultAIAssistantTemplate(UID128 assistantUID) => REQ.New("chatai", "assistants", "default", assistantUID).PostAsync();

        public static Task<ModelRunnerStatus> GetModelRunnerState() => REQ.New("chatai", "model", "state").GetAsync<ModelRunnerStatus>();
        public static Task TriggerDownloadModels() => REQ.New("chatai", "model", "download").PostAsync();
    }
}
