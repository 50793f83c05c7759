/*
 * Sets up the chat view and its shared state. The selected chat, the loaded chat list and the item
 * being viewed are observables, and RenderChat re-renders the chat pane whenever the selected chat
 * changes. Embedded use shows only the chat pane. The full view adds a resizable split whose left
 * side is the chat list or, while an item is viewed, that item's preview. Streamed replies arrive
 * over the websocket and reach the current RenderChat through _onMessageCompletionReceived.
 * LoadChats refreshes the list and the static set that MaybeRedraw checks.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Threading.Tasks;
using H5;
using H5.Core;
using static H5.Core.dom;

using Tesserae;
using UID;
using Mosaik.API;
using Mosaik.Schema;
using Mosaik.Helpers;

#pragma warning disable CA1416

using static Tesserae.UI;
using static TNT.T;

namespace Mosaik.Components
{
    public partial class ChatAIView : IComponent
    {
        /// <summary>
        /// Static, so shared by all instances: the UIDs of the chats last loaded, and a callback
        /// that reloads that view's list. MaybeRedraw uses both.
        /// </summary>
        private static HashSet<UID128> _visibleChats;
        private static Action _updateVisibleChats = null!;
        #region Interface Components
        private readonly SettableObservable<ChatMetadata> _selectedChat = new SettableObservable<ChatMetadata>(null);
        private readonly ObservableList<ChatMetadata> _existingChats = new ObservableList<ChatMetadata>();
        private readonly SettableObservable<UID128AndPage> _viewingNode = new SettableObservable<UID128AndPage>(null);
        #endregion
        #region Chat instance states
        private readonly IComponent _container;
        private readonly bool _isEmbedded;
        private readonly IDefer _deferedChat;
        private Action<int, string>? _onMessageCompletionReceived;
        private static dynamic? _showdown;

        private UID128 _pendingMessageUID = null;
        private SelectAIAssistantTemplateDropdown _dropdownAIAssistantTemplate = null!;
        private Button _btnSearchAndChat = null!;
        private Button _btnSend = null!;
        private Button _btnStop = null!;
        private TextArea _textBox = null!;
        private HorizontalSplitView _horzView = null!;

        /// <summary>
        /// Exact, case-sensitive match against two source names.
        /// </summary>
        public static bool IsAISource(String source)
        {
            switch (source)
            {
                case "ChatGPT":
                case "Llama":
                    return true;
                default: return false;
            }
        }

        public static bool IsAIMessage(Mosaik.Schema.Node node)
        {
            if (node.TryGetSource(out var source))
                return IsAISource(source);

            return false;
        }

        #endregion
        #region In Browser UI

        private static HTMLElement? _aiBubble;
        private static Button? _aiBubbleButton;
        private static double _aiBubbleTimeout;
        private static Action<Event>? _aiBubbleScrollListener;
        private static bool _ignoreScrollEvents = false;
        #endregion
        #region Class Constructors
        internal ChatAIView(Parameters state, bool embeddedChat = false)
        {
            // A message UID is kept as pending only when the state also has a pending key;
            // RenderChat then looks for that message.
            if (state.TryGetValue("messageUID", out var msgUID) && UID128.LooksValid(msgUID))
            {
                if (state.TryGetValue("pending", out var _))
                {
                    _pendingMessageUID = new UID128(msgUID);
                }
            }

            // Re-renders the chat pane each time _selectedChat changes; null gives an empty new
            // chat.
            _deferedChat = Defer(_selectedChat, async (activeChat) =>
            {
                return await RenderChat(activeChat);
            });

            _isEmbedded = embeddedChat;

            if (embeddedChat)
            {
                _container = _deferedChat;
                // With no preview pane here, a reference opens its item in the node preview, as the item's label does, and the chat
                // stays; the reference is let go, so that it opens again.
                _viewingNode.Observe(v => { if (v != null) { NodePreview.For(v.UID, v.Page > 0 ? new Parameters().With("PageNumber", v.Page.ToString()) : null); _viewingNode.Value = null; } });
            }
            else
            {
                var chatList = Defer(
                    _existingChats,
                    _selectedChat,
                    (existingChats, selectedChat) =>
                    {
                        return Task.FromResult(RenderChatList(existingChats, selectedChat).S());
                    });

                // Loads the list in the background, then selects the chat named by chatUID if it
                // is listed. The key is removed so it is applied only once.
                Task.Run(async () =>
                {
                    await LoadChats();

                    if (state.TryGetValue("chatUID", out var chatUID))
                    {
                        var newChatUID = new UID128(chatUID);
                        if (_existingChats.Value!
                            .TryGetFirst(metadata => metadata.UID == newChatUID, out var newChat))
                        {
                            _selectedChat.Value = newChat;
                        }

                        state.Remove("chatUID");
                    }
                })
                .FireAndForget();

                var content = SplitView().S()
                    .Right(
                        _deferedChat.S());

                UID128 viewing = null;
                // The left pane shows the chat list at 300 px when nothing is viewed, and the
                // item's preview at half width when a different item is opened. A change of page
                // on the same item leaves the pane as it is.
                _viewingNode.Observe(uid128AndPage =>
                {
                    if (uid128AndPage == null)
                    {
                        viewing = null;
                        content
                        .LeftIsSmaller(300.px())
                        .Resizable()
                        .Left(chatList.S());
                    }
                    else if (viewing != uid128AndPage.UID)
                    {
                        viewing = uid128AndPage.UID;
                        content
                        .LeftIsSmaller(50.percent())
                        .Resizable()
                        .Left(RenderNodeForChat(uid128AndPage));
                    }
                });

                _container = UI.HubStack(
                        t("AI Assistant"),
                        "#/chat-ai")
                    .S()
                    .Section(
                        content,
                        grow: true)
                    .Class("chat-hub");
            }

            CommandManager.DisableInfoBoxWhileMounted(this._container);
            // Messages have the form chatUID§part§text and are split into at most three pieces, so
            // the text may itself contain §. For example, "X§4§Hello" gives part 4 with text
            // Hello. Only messages for the selected chat are passed on.
            Websocket.Subscribe(_container, SocketMsgType.ChatAI, msg =>
            {
                var parts = msg.Split(new[] { '§' }, 3);
                var chatUID = new UID128(parts[0]);
                var partCount = int.Parse(parts[1]);
                var content = parts[2];

                if (_selectedChat.Value?.UID == chatUID)
                    _onMessageCompletionReceived?.Invoke(partCount, content);
            });
        }
        #endregion

        /// <summary>
        /// The embedded view keeps no list. Otherwise this loads the chat list, points the static
        /// reload callback at this instance and refreshes the visible set. It also drops a
        /// selection that is not among the loaded chats.
        /// </summary>
        private async Task LoadChats()
        {
            if (_isEmbedded) return;
            var chats = await ChatAI.ListChats(20, 0);
            _existingChats.Clear();
            _existingChats.AddRange(chats);
            _updateVisibleChats = () => LoadChats().FireAndForget();
            _visibleChats = chats.Select(c => c.UID).ToHashSet();
            if (!_visibleChats.Contains(_selectedChat.Value?.UID))
            {
                _selectedChat.Value = null;
            }
        }
    }
}
