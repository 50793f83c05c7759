/*
 * Builds the chat screen: a list of earlier chats grouped by age and, for the selected chat, a
 * message pane above an input pane. RenderChat keeps per-chat state in locals: the loaded
 * messages, streamed parts keyed by part number, process records and a done flag. It installs
 * _onMessageCompletionReceived, through which the constructor's websocket handler feeds in
 * streamed parts. RenderPlaceholderMessage observes those parts and draws the reply in progress,
 * while RenderMessage draws stored messages. Assistant text goes through ConvertMarkdown, which
 * needs LoadLibraries first. ReplacePageReferences then turns reference markers into buttons that
 * set _viewingNode, which opens an item beside the chat.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Threading.Tasks;
using H5;
using H5.Core;
using static H5.Core.dom;
using static TNT.T;
using Tesserae;
using UID;
using Mosaik.API;
using Mosaik.FrontEnd;
using Mosaik.FrontEnd.Desktop;
using Mosaik.Components.Data;
using Mosaik.Schema;
using Mosaik.Helpers;
using static Mosaik.UI;
using static Mosaik.FrontEnd.Components.AsLabels;

#pragma warning disable CA1416

namespace Mosaik.Components
{
    public partial class ChatAIView
    {
        /// <summary>
        /// Puts the New Chat button above a scrolling list. Chats are grouped by their
        /// low-resolution humanized time, and each group is headed by that label in title case.
        /// GroupBy keeps groups in order of first appearance and chats in the order given.
        /// </summary>
        private IComponent RenderChatList(IReadOnlyList<ChatMetadata> existingChats, ChatMetadata selectedChat)
        {
            var newChatButton = Button(t("New Chat")).WS().NoWrap()
                .Class("chat-new-button").Class("chat-button").TextLeft().SetIcon(UIcons.Plus).LessPadding()
                .OnClickSpinWhile(() => CreateNewEmptyChat());

            var chatList = VStack().WS()
                .ScrollY().H(10).Grow();

            foreach (var g in existingChats.GroupBy(c => c.Time.HumanizeLowRes()))
            {
                chatList.Add(TextBlock(StringBuilderExt.ToTitleCase(g.Key)).Tiny().WS().TextLeft().PL(5));
                foreach (var c in g)
                {
                    // The selected chat is matched by UID, not by reference, because the list
                    // holds freshly loaded metadata objects.
                    chatList.Add(RenderChatButton(c, selectedChat?.UID == c.UID));
                }
            }

            return VStack().S().PR(4)
                .Children(
                    newChatButton,
                    chatList
                );
        }

        /// <summary>
        /// Draws one chat row. The row is a button showing the assistant template's image, or a
        /// comment icon when the template has none, plus the chat name. Its tooltip gives the full
        /// name and humanized time, and a delete button sits beside it.
        /// </summary>
        private IComponent RenderChatButton(ChatMetadata chatMetadata, bool isSelected)
        {
            var tooltip = Button("")
                .TextLeft()
                .Class("chat-button")
                .LessPadding()
                .Ellipsis()
                .ReplaceContent(
                    HStack().AlignItemsCenter().Children(
                        If(chatMetadata.AIAssistantTemplate?.Image != null,
                            Image(chatMetadata.AIAssistantTemplate.Image ?? "./assets/img/icons/ai.svg")
                                .W(24).H(24)
                                .Circle()
                                .Class("chat-image")
                                .Contain()
                                .MR(8),
                            Icon(UIcons.Comment, weight: UIconsWeight.Regular)
                        ),
                        TextBlock(chatMetadata.Name)
                    )
                )
                .Tooltip(
                    TextBlock(chatMetadata.Name + "\n" + chatMetadata.Time.Humanize())
                        .BreakSpaces()
                        .MaxWidth(350.px())
                );
            // The selected row is marked and scrolled to the top of the list once it is mounted.
            if (isSelected)
            {
                tooltip.Class("chat-active");
                ScrollInToView(tooltip, ScrollLogicalPosition.start);
            }
            // Clicking sets _selectedChat, which the constructor's Defer turns into a fresh
            // RenderChat for that chat.
            tooltip.OnClick(() => _selectedChat.Value = chatMetadata);
            return HStack()
            .WS()
            .AlignItemsCenter()
            .Children(
                tooltip.W(10).Grow(),
                Button("").LessPadding().Class("chat-delete")
                    .SetIcon(UIcons.Trash, "var(--tss-danger-background-color)")
                    .OnClickSpinWhile(async () =>
                    {
                        // The list is reloaded first. If the deleted chat was the open one, the
                        // selection is then cleared, so the chat pane renders an empty new chat.
                        await ChatAI.DeleteChat(chatMetadata.UID);
                        await LoadChats();

                        if (_selectedChat.Value?.UID == chatMetadata.UID)
                            _selectedChat.Value = null;
                    }
                ))
            .Class("chat-entry");
        }

        /// <summary>
        /// Builds an embedded view. The chat UID is added to the parameters under chatUID only when
        /// it is set.
        /// </summary>
        public static IComponent EmbeddChat(UID128 chat = null)
        {
            var actualChat = new Parameters();
            if (!UID128.IsNull(chat))
                actualChat.With("chatUID", (string)chat);
            return new ChatAIView(actualChat, true);
        }

        /// <summary>
        /// Builds the pane for one chat, or for a chat not yet created when activeChat is null. All
        /// streaming state lives in locals shared by the closures below. Each call overwrites the
        /// instance fields for the buttons, text box, split view and _onMessageCompletionReceived,
        /// so they refer to the pane rendered last.
        /// </summary>
        private async Task<IComponent> RenderChat(ChatMetadata activeChat)
        {
            // Showdown and DOMPurify must be loaded before any message is converted to HTML.
            await LoadLibraries();
            // With no chat yet, the pane starts with no messages.
            var messages = Array.Empty<ChatAI_Message>();
            if (activeChat != null)
                messages = await ChatAI.ListMessages(activeChat.UID);

            var obsMessages = new ObservableList<ChatAI_Message>(messages);
            // Streamed parts of the reply in progress, keyed by part number. Two keys are
            // reserved: -1 holds the "..." shown while waiting for the first part, and
            // int.MaxValue holds an empty string that marks the reply as finished.
            var streamingMessage = new ObservableDictionary<int, string>();
            // Process records announced in the stream, keyed by process id, used to draw the
            // [PROCESS:id:name] markers as cards.
            var streamingProcesses = new Dictionary<int, ChatAI_Process>();

            _dropdownAIAssistantTemplate = new SelectAIAssistantTemplateDropdown(activeChat?.AIAssistantTemplate ?? App.InterfaceSettings?.SelectedAIAssistantTemplate, () => _selectedChat?.Value?.UID, obsMessages);
            _dropdownAIAssistantTemplate.ReloadOptions();
            _btnSearchAndChat = Button("").SetIcon(UIcons.Target).H(32);
            _btnSend = Button("").SetIcon(UIcons.Note_Sticky).H(32);
            _btnStop = Button("").SetIcon(UIcons.Playback_Stop).H(32);
            _textBox = TextArea("")
                .SetPlaceholder(t("Type your message here"))
                .Class("chat-box")
                .Focus();

            // Drafts are stored under the chat UID only once the chat has messages; a new or empty
            // chat uses the shared null slot.
            if (ChatAIDraftMsgStorage.TryGet(messages.Any() ? activeChat?.UID : null, out var draftMsg))
            {
                _textBox.Text = draftMsg;
            }
            
            _textBox.OnChange((ta, _) => ChatAIDraftMsgStorage.Set(messages.Any() ? activeChat?.UID : null, ta.Text));
            _btnStop.Collapse();

            // Set when <DONE>, <FAIL> or Stop ends the reply, and reset by each send. While it is
            // set, late parts no longer bring back the Stop button.
            var receivedDone = false;

            // Replaces the shown messages with the stored ones and drops the streamed parts, which
            // hides the streaming bubble now that the reply is saved.
            async Task ReloadMessages()
            {
                messages = await ChatAI.ListMessages(activeChat.UID);
                obsMessages.Clear();
                obsMessages.AddRange(messages);
                streamingMessage.Clear();
                streamingProcesses.Clear();
            }

            // Receives each streamed part with its part number. Text parts are stored under that
            // number, so parts that arrive out of order are still joined in order. <PROC> parts
            // carry a JSON process record and are stored as a marker. <DONE> and <FAIL> end the
            // reply and restore the buttons.
            _onMessageCompletionReceived = (count, msg) =>
            {
                // The first part after a send drops the "..." waiting entry, together with
                // anything left over.
                if (streamingMessage.ContainsKey(-1))
                {
                    streamingMessage.Clear();
                    streamingProcesses.Clear();
                }

                // Only <DONE> reloads from the server; <FAIL> keeps the partial text and just ends
                // the reply. Setting int.MaxValue removes the typing cursor.
                if (msg == "<DONE>")
                {
                    ReloadMessages().FireAndForget();
                    _btnSend.Show();
                    _btnSend.IsEnabled = true;
                    UpdateAISearchButton(_dropdownAIAssistantTemplate.DisableAISearch.Value);
                    _btnStop.Collapse();
                    receivedDone = true;
                    streamingMessage[int.MaxValue] = "";
                }
                else if (msg == "<FAIL>")
                {
                    _btnSend.Show();
                    _btnSend.IsEnabled = true;
                    UpdateAISearchButton(_dropdownAIAssistantTemplate.DisableAISearch.Value);
                    _btnStop.Collapse();
                    receivedDone = true;
                    streamingMessage[int.MaxValue] = "";
                }
                else if (msg.StartsWith("<PROC>"))
                {
                    // The record after the prefix is stored by process id, so a later record with
                    // the same id replaces the earlier one and updates its card on the next
                    // redraw.
                    var proc = Newtonsoft.Json.JsonConvert.DeserializeObject<ChatAI_Process>(
                        msg.Substring("<PROC>".Length));
                    streamingProcesses[proc.Id] = proc;
                    streamingMessage[count] = $"[PROCESS:{proc.Id}:{proc.Name}]";

                }
                else
                {
                    streamingMessage[count] = msg;
                    // A part arriving after the reply has ended leaves Send in place. Otherwise
                    // Send and Search are hidden and Stop is shown for the running reply.
                    if (receivedDone)
                    {
                        _btnSend.Show();
                        _btnSend.IsEnabled = true;
                        UpdateAISearchButton(_dropdownAIAssistantTemplate.DisableAISearch.Value);
                        _btnStop.Collapse();
                    }
                    else
                    {
                        _btnSend.Collapse();
                        _btnSend.IsEnabled = false;
                        _btnSearchAndChat.Collapse();
                        _btnSearchAndChat.IsEnabled = false;
                        _btnStop.Show();
                    }
                }
            };
            // Single throws unless exactly one loaded message has the pending UID. The UID is then
            // cleared, so the check happens once.
            if (!UID128.IsNull(_pendingMessageUID))
            {
                var preloadedMessage = messages.Where(m => m.UID == _pendingMessageUID).Single();
                _pendingMessageUID = null;
            }
            // Sending trims the text and ignores blank input. It shows the message at once with a
            // null UID, adds the "..." placeholder and swaps Send for Stop. If there is no chat
            // yet it creates one, with the dropdown's template or else the one from the interface
            // settings, and then posts the message. The reply arrives through
            // _onMessageCompletionReceived.
            _btnSend.OnClickSpinWhile(
                async () =>
                {
                    var sentence = _textBox.Text.Trim();
                    if (string.IsNullOrWhiteSpace(sentence))
                        return;

                    receivedDone = false;
                    _textBox.ClearText();
                    // The draft is cleared under the same key it was stored under, which is the
                    // shared slot while the chat has no messages.
                    ChatAIDraftMsgStorage.Clear(messages.Any() ? activeChat?.UID : null);
                    streamingMessage.Clear();
                    streamingProcesses.Clear();
                    streamingMessage[-1] = "...";
                    obsMessages.Add(new ChatAI_Message()
                    {
                        Text = sentence,
                        Author = App.InterfaceSettings.UserContactUID ?? CurrentUser.UID,
                        Time = DateTimeOffset.UtcNow,
                        UID = null
                    });
                    _btnSearchAndChat.Fade();
                    // The buttons are collapsed and disabled only after the fade finishes.
                    _btnSend.Fade(() =>
                    {
                        _btnSearchAndChat.Collapse();
                        _btnSearchAndChat.IsEnabled = false;
                        _btnSend.Collapse();
                        _btnSend.IsEnabled = false;
                        _btnStop.Show();
                    });
                    if (activeChat == null)
                    {
                        var selectedAssistant = _dropdownAIAssistantTemplate.GetSelectedAIAssistantTemplate();
                        if (selectedAssistant == null)
                        {
                            selectedAssistant = App.InterfaceSettings.SelectedAIAssistantTemplate?.UID;
                        }
                        activeChat = await ChatAI.NewChat(selectedAssistant);
                    }
                    await ChatAI.PostMessage(activeChat.UID, sentence);
                    // Selecting the chat and reloading the list makes a newly created chat appear
                    // and be marked in the list.
                    _selectedChat.Value = activeChat;
                    await LoadChats();
                    Analytics.Track(_viewingNode.Value != null ? Analytics.EventType.ViewChatMessageWithNodeContext : Analytics.EventType.ViewChatMessage);
                });

            // The search-and-chat button exists only with vector search. It follows the same steps
            // as Send but posts with aiSearch, and the dropdown's DisableAISearch flag is observed
            // to hide or show it.
            if (App.InterfaceSettings.HasVectorSearch)
            {
                _dropdownAIAssistantTemplate.DisableAISearch.Observe(v => UpdateAISearchButton(v && _btnSend.IsEnabled));
                _btnSearchAndChat.OnClickSpinWhile(
                    async () =>
                    {
                        var sentence = _textBox.Text.Trim();
                        if (string.IsNullOrWhiteSpace(sentence))
                            return;

                        receivedDone = false;
                        _textBox.ClearText();
                        ChatAIDraftMsgStorage.Clear(messages.Any() ? activeChat?.UID : null);
                        streamingMessage.Clear();
                        streamingProcesses.Clear();
                        streamingMessage[-1] = "...";
                        obsMessages.Add(new ChatAI_Message()
                        {
                            Text = sentence,
                            Author = App.InterfaceSettings.UserContactUID ?? CurrentUser.UID,
                            Time = DateTimeOffset.UtcNow,
                            UID = null
                        });
                        _btnSearchAndChat.Fade();
                        _btnSend.Fade(() =>
                        {
                            _btnSearchAndChat.Collapse();
                            _btnSearchAndChat.IsEnabled = false;
                            _btnSend.Collapse();
                            _btnSend.IsEnabled = false;
                            _btnStop.Show();
                        });
                        if (activeChat == null)
                        {
                            var selectedAssistant = _dropdownAIAssistantTemplate.GetSelectedAIAssistantTemplate();
                            if (selectedAssistant == null)
                            {
                                selectedAssistant = App.InterfaceSettings.SelectedAIAssistantTemplate?.UID;
                            }
                            activeChat = await ChatAI.NewChat(selectedAssistant);
                        }
                        await ChatAI.PostMessage(activeChat.UID, sentence, aiSearch: true);
                        _selectedChat.Value = activeChat;
                        await LoadChats();
                        Analytics.Track(Analytics.EventType.ViewChatMessageWithSearchContext);
                    });
            }
            else
            {
                _btnSearchAndChat.Collapse();
            }

            // Stop cancels the reply on the server, then marks it finished locally so the cursor
            // goes away and Send returns without waiting for <DONE>.
            _btnStop.OnClickSpinWhile(async () =>
            {
                if (activeChat == null)
                    return;

                await ChatAI.CancelChat(activeChat.UID);

                receivedDone = true;
                streamingMessage[int.MaxValue] = "";
                _btnStop.Collapse();
                _btnSend.Show();
                if (App.InterfaceSettings.HasVectorSearch)
                    UpdateAISearchButton(_dropdownAIAssistantTemplate.DisableAISearch.Value && _btnSend.IsEnabled);
                _btnSend.IsEnabled = true;
            });

            // Enter sends when Send is enabled; Shift+Enter falls through and inserts a new line.
            _textBox.OnKeyDown((tb, e) =>
            {
                if (e.key == "Enter" && !e.shiftKey && _btnSend.IsEnabled)
                {
                    _btnSend.RaiseOnClick(e.As<MouseEvent>());
                    StopEvent(e);
                }
            });
            _horzView = HorizontalSplitView().S();
            // After a paste, a 16 ms timeout lets the text area take in the pasted text before it
            // is measured. If the content is taller than 120 px and taller than the text box, the
            // bottom pane grows to the content height, capped at 500 px. With a smaller box, a 300
            // px paste gives 300 px and an 800 px paste gives 500 px.
            _textBox.OnPasted((a, __) => window.setTimeout((_) =>
            {
                if (!string.IsNullOrEmpty(_textBox.Text))
                {
                    var element = _textBox.Render();
                    var height = element.querySelector(".tss-textbox").As<HTMLTextAreaElement>().scrollHeight;
                    var containerHeight = element.getBoundingClientRect().As<DOMRect>().height;
                    if ((height > 120 && height > containerHeight))
                    {
                        _horzView.BottomIsSmaller(Math.Min(height, 500).px(), null);
                    }
                }
            }, 16));
            // The message list re-renders whenever obsMessages changes. The streaming bubble sits
            // inside it and updates itself from streamingMessage.
            return _horzView
                .Top(Defer(obsMessages, (msgs) => RenderMessages(activeChat, msgs, streamingMessage, streamingProcesses).S().AsTask()).S())
                .Bottom(
                    VStack().S().Class("chat-box-container").NoDefaultMargin()
                    .Children(
                        _textBox.WS().H(10).Grow(),
                        HStack().WS().AlignItemsCenter().NoDefaultMargin()
                        .Children(
                            _dropdownAIAssistantTemplate.PL(4).PB(4),
                            Button("")
                            .SetIcon(UIcons.Settings_Complete)
                            .Tooltip(t("Edit or create a new assistant"))
                            .OnClick(() => 
                            { 
                                // Opens the assistant preferences, adding a chat parameter with
                                // the current chat UID when there is one.
                                Router.Navigate(DefaultRoutes.Preferences.Open("ai-assistant")
                                + (string.IsNullOrEmpty((string)activeChat?.UID) ? "" : $"&{"chat"}={activeChat?.UID}"));
                            }),
                            Empty().Grow(),
                            _btnSearchAndChat,
                            _btnSend,
                            _btnStop
                        )
                    )
                )
                .BottomIsSmaller(120.px(), 50.vw())
                .Resizable();
        }

        /// <summary>
        /// true hides and disables the search-and-chat button; false enables and shows it.
        /// </summary>
        private void UpdateAISearchButton(bool v)
        {
            if (v)
            {
                _btnSearchAndChat.IsEnabled = false;
                _btnSearchAndChat.Collapse();
            }
            else
            {
                _btnSearchAndChat.IsEnabled = true;
                _btnSearchAndChat.Show();
            }
        }

        /// <summary>
        /// Loads the node and shows its preview embedded beside the chat. A close button in the
        /// title clears _viewingNode, and a page above 0 is passed as PageNumber.
        /// </summary>
        private IComponent RenderNodeForChat(UID128AndPage uid)
        {
            return Defer(async () =>
            {
                var node = await Mosaik.API.Nodes.GetAsync(uid.UID);
                var typeName = NodeRenderer.GetDisplayName(node.Type);
                var btnBack = Button("")
                    .SetIcon(UIcons.Cross_Circle)
                    .Tooltip(t($"Close {typeName}"))
                    .OnClick(() => _viewingNode.Value = null);
                var preview = await NodePreview.CreatePreviewModalForAsync(
                    node,
                    uid.Page > 0 ? new Parameters().With("PageNumber", uid.Page.ToString()) : null,
                    h => h.Title =
                        HStack().WS().AlignItemsCenter()
                        .Children(
                            btnBack,
                            h.Title.W(10).Grow()
                        )
                );
                // For a file, later changes of _viewingNode only move the viewer to the new page.
                // This happens while the preview is still mounted and the current PDF viewer shows
                // that same file. The constructor does not rebuild the pane when only the page
                // changes.
                if (node.Type == "_FileEntry")
                {
                    _viewingNode.ObserveFutureChanges(v =>
                    {
                        if (Tesserae.UI.IsMounted(preview) 
                            && PdfViewer.Current != null 
                            && v != null
                            && PdfViewer.Current.UID == v.UID)
                        {
                            PdfViewer.Current.GoToPage(v.Page);
                        }
                    });
                }
                return preview.ShowEmbedded().S();
            }).S();
        }

        /// <summary>
        /// Must finish before ConvertMarkdown is called, because the converter it creates is kept
        /// in the static _showdown. The options turn on tables, emoji, simple line breaks, links
        /// from plain URLs and fenced code blocks.
        /// </summary>
        public static async Task LoadLibraries()
        {
            await ExternalLibraries.LoadShowdown();
            await ExternalLibraries.LoadPurify();

            _showdown = Script.Write<dynamic>(@"new showdown.Converter({'tables': true, 'emoji': true, 'simplelinebreaks': true,
                'simplifiedAutoLink': true, 'smoothLivePreview': true, 'ghCodeBlocks': true })");
        }

        /// <summary>
        /// Lays out a chat's messages in a scroll area. An empty chat gets the benefits panel and
        /// example prompts, then comes the chatting-about bubble if any, each stored message, and
        /// last the streaming bubble. The title stack is passed to the streaming bubble, which
        /// collapses it once a reply starts.
        /// </summary>
        private IComponent RenderMessages(ChatMetadata forChat, IReadOnlyList<ChatAI_Message> msgs, ObservableDictionary<int, string> streamingMessage, Dictionary<int, ChatAI_Process> streamingProcesses)
        {
            var list = ScrollBar.ScrollY(VStack().S());
            var title = VStack();
            if (msgs.Count == 0)
            {
                title.Children(
                    AIAssistantBenefits(),
                    TextBlock(t("Examples:")).PT(16)
                );
                var localPrompt = new string[]
                {
                    t("What's the best way to stay productive?"),
                    t("Can you give me a random fact?"),
                    t("What's your opinion on artificial intelligence?"),
                    t("Can you make a plan for a day trip in Paris?")
                };
                // Each example is typed into the box and sent through the Send button, as if the
                // user had entered it.
                foreach (var word in localPrompt)
                    title.Add(
                        Button(word)
                        .TextLeft()
                        .OnClickSpinWhile(() => SendMessage(word)));
                list.Add(title);
            }

            if (TryRenderChattingAbout(msgs.Count, forChat, _viewingNode, out var chattingAboutComponent))
            {
                list.Add(chattingAboutComponent);
                // With a chatting-about bubble, the benefits and examples are hidden.
                title.Collapse();
            }

            for (var i = 0; i < msgs.Count; i++)
            {
                var msgRendered = RenderMessage(forChat, msgs[i], _viewingNode, msgs.Count > i + 1).WS();
                list.Add(msgRendered);

                // Only the last message is scrolled into view, aligned to the bottom.
                if (i == msgs.Count - 1)
                    ScrollInToView(msgRendered, ScrollLogicalPosition.end);
            }

            list.Add(RenderPlaceholderMessage(forChat, streamingMessage, title, streamingProcesses).WS());

            return list;
        }

        /// <summary>
        /// Returns true, with a bubble listing the chat's ChattingAbout items, when there are any.
        /// For a chat without messages, the bubble also asks what the user wants to learn. Clicking
        /// an item goes through RenderLabel.
        /// </summary>
        internal static bool TryRenderChattingAbout(int msgCount, ChatMetadata forChat, SettableObservable<UID128AndPage> viewingNode,
            out IComponent chattingAboutComponent)
        {
            if (forChat != null
                && forChat.ChattingAbout != null
                && forChat.ChattingAbout.Any())
            {
                if (msgCount > 0)
                {
                    chattingAboutComponent = VStack().WS().Children(
                        HStack().WS().Children(
                            Image(forChat?.AIAssistantTemplate?.Image ?? "./assets/img/icons/ai.svg").W(32).H(32).Circle()
                                .Class("chat-image").Contain(),
                            TextBlock(t("We're chatting about:")).Class("chat-message").W(10).Grow().PL(8).PT(6).PB(8)
                        ),
                        AsLabels(forChat.ChattingAbout, null, null, null, TextSize.Small, (lb, view) => RenderLabel(lb, view, viewingNode)).PL(42)
                        ).Class("chat-bubble");
                }
                else
                {
                    chattingAboutComponent = VStack().WS().Children(
                        HStack().WS().Children(
                            Image(forChat?.AIAssistantTemplate?.Image ?? "./assets/img/icons/ai.svg").W(32).H(32).Circle()
                                .Class("chat-image").Contain(),
                            TextBlock(t("We're chatting about:")).Class("chat-message").W(10).Grow().PL(8).PT(6).PB(8)
                        ),
                        AsLabels(forChat.ChattingAbout, null, null, null, TextSize.Small, (lb, view) => RenderLabel(lb, view, viewingNode)).PL(42),
                        TextBlock(t("What would you like to learn about it?")).PL(42).PT(12)
                    ).Class("chat-bubble");
                }
                return true;
            }
            else
            {
                chattingAboutComponent = null;
                return false;
            }
        }

        internal static IComponent AIAssistantBenefits() => EmptyBenefits(
                    t("AI Assistant"), "./assets/img/icons/ai.svg",
                    t("Streamlines tasks, saves time"),
                    t("Provides instant, relevant information"),
                    t("May occasionally generate incorrect information"),
                    t("Please verify facts independently before making decisions"),
                    Button(t("Learn More")).OnClick(() => FrontEnd.Desktop.ElectronBridge.OpenNewWindow("https://vendor.example/ai-assistant", true)),
                    UIcons.Check, UIcons.Check, UIcons.Trophy, UIcons.Trophy,
                    "var(--tss-success-background-color)", "var(--tss-success-background-color)",
                    "var(--tss-secondary-foreground-color)", "var(--tss-secondary-foreground-color)"
                    );

        /// <summary>
        /// Types the text one character every 30 ms, so a 40-character prompt takes about 1.2 s,
        /// then clicks Send with a synthetic mouse event.
        /// </summary>
        private async Task SendMessage(string input)
        {
            string sentence = "";
            foreach (var word in input)
            {
                sentence += word;
                _textBox.Text = sentence;
                await Task.Delay(30);
            }
            _btnSend.RaiseOnClick(new MouseEvent((string)null));
        }

        /// <summary>
        /// Calls WhenMounted of the provided msgRendered with a delegate that renders it and then
        /// scrolls it into view.
        /// </summary>
        public static void ScrollInToView(IComponent msgRendered, ScrollLogicalPosition anchor)
        {
            msgRendered.WhenMounted(() =>
            {
                var elm = msgRendered.Render();
                elm.scrollIntoView(new ScrollIntoViewOptions()
                {
                    block = anchor,
                    behavior = ScrollBehavior.instant,
                    inline = ScrollLogicalPosition.nearest
                });
            });
        }
        /// <summary>
        /// Each read builds a new observable from the interface settings, falling back to a
        /// template holding only the default assistant UID. Changes made through one instance are
        /// not seen by another.
        /// </summary>
        public static SettableObservable<AIAssistantTemplate> SelectedAIAssistantTemplate
        {
            get
            {
                var selected = App.InterfaceSettings.SelectedAIAssistantTemplate;

                if (selected == null)
                {
                    selected = new AIAssistantTemplate
                    {
                        UID = AIAssistantSettings.DefaultAIAssistantUID
                    };
                }

                return new SettableObservable<AIAssistantTemplate>(selected);
            }
        }

        /// <summary>
        /// Draws the bubble for the reply in progress and redraws it on each change of
        /// streamingMessage. No entries hides it, and the -1 entry shows "..." in the thinking
        /// style. Otherwise the parts are joined by part number and converted from markdown, and
        /// process markers become cards. The cursor ▮ is added until int.MaxValue marks the end:
        /// {0:"Hel", 1:"lo"} shows Hello▮, and adding int.MaxValue shows Hello.
        /// </summary>
        public static IComponent RenderPlaceholderMessage(ChatMetadata forChat, ObservableDictionary<int, string> streamingMessage, IComponent disclaimer,
            Dictionary<int, ChatAI_Process> streamingProcesses)
        {
            var textBlock = TextBlock("", true, true)
                .Class("chat-message").BreakSpaces().Wrap().W(10).Grow().PL(8);
            var msgHStack = HStack()
                .WS()
                .Children(
                    Image(forChat?.AIAssistantTemplate?.Image ?? "./assets/img/icons/ai.svg").W(32).H(32)
                        .Class("chat-image")
                        .Contain(),
                    textBlock,
                    Button("").SetIcon(UIcons.Copy).Class("chat-copy").OnClick(() => ElectronBridge.CopyToClipboard(textBlock.Text, true, t("Copied!"), textBlock.HTML)))
                .Class("chat-bubble");

            // Scrolls the bubble to the bottom once mounted, and again after every update below.
            ScrollInToView(msgHStack, ScrollLogicalPosition.end);
            streamingMessage.Observe(dict =>
            {
                if (dict.Count == 0)
                {
                    textBlock.Text = "";
                    textBlock.RemoveClass("chat-thinking");
                    msgHStack.Collapse();
                }
                else if (streamingMessage.ContainsKey(-1))
                {
                    textBlock.Text = "...";
                    textBlock.Class("chat-thinking");
                    msgHStack.Show();
                    disclaimer.Collapse();
                }
                else
                {
                    var done = streamingMessage.ContainsKey(int.MaxValue);
                    streamingMessage.Remove(-1);
                    // The thinking style stays only while the single remaining part is still
                    // "...".
                    if (streamingMessage.Count > 1 || streamingMessage.First().Value != "...")
                    {
                        textBlock.RemoveClass("chat-thinking");
                    }
                    textBlock.HTML =
                        ReplaceProcesses(streamingProcesses,
                            ConvertMarkdown(string.Join("", streamingMessage.OrderBy(kv => kv.Key).Select(kv => AppendExtraLineIfNeed(kv.Value))) + (done ? "" : "▮")));
                    msgHStack.Show();
                    disclaimer.Collapse();
                }

                ScrollInToView(msgHStack, ScrollLogicalPosition.end);
            });
            return msgHStack;
        }

        /// <summary>
        /// Turns [PROCESS:id:name] markers into cards. The first pattern makes anchors carrying the
        /// id and name, and the second catches any marker left without a numeric id. The text is
        /// rendered to a DOM element so each anchor can be swapped for a card, and the element's
        /// HTML is returned.
        /// </summary>
        private static string ReplaceProcesses(Dictionary<int, ChatAI_Process> streamingProcesses, string text)
        {
            if (streamingProcesses == null || streamingProcesses.Count == 0)
                return text;

            var regex = new H5.Core.es5.RegExp(@"\[PROCESS:(\d+):([^]]*?)\]", "gmi");
            var regexError = new H5.Core.es5.RegExp(@"\[PROCESS:([^]]*?)\]", "gmi");
            text = Script.Write<string>(@"{0}.replaceAll({1},{2})", text,
                    regex, "<a class='chat-process' data-id='$1' data-process='$2'>Process: $2</a>");
            text = Script.Write<string>(@"{0}.replaceAll({1},{2})", text,
                    regexError, "<a class='chat-process' data-id='' data-process='$1'>Process: $1</a>");
            var content = TextBlock(text, true, true).BreakSpaces();

            var div = content.Render();
            var processes = div.querySelectorAll(".chat-process");

            foreach (var item in processes)
            {
                var process = item.As<HTMLElement>().dataset["process"].As<string>();
                var id = item.As<HTMLElement>().dataset["id"].As<string>();

                ChatAI_Process sp;
                // A known id gets a card with the process image if one is set. It also gets a
                // progress bar when Progress is between 0 and 1 and not done (0.4 shows 40). It
                // gets a check mark when done, or an indeterminate bar otherwise.
                if (!string.IsNullOrEmpty(id)
                    && streamingProcesses != null
                    && streamingProcesses.TryGetValue(int.Parse(id),
                        out sp))
                {
                    var content2 = HStack()
                        .Class("chat-process-card")
                        .AlignItemsCenter();
                    if (!string.IsNullOrEmpty(sp.Image))
                    {
                        content2.Add(
                            Image(sp.Image)
                            .H(48).W(48)
                            .Class("chat-process-image"));
                    }

                    var pname = TextBlock(sp.Name).SemiBold()
                            .Class("chat-process-name")
                            .Ellipsis()
                            .WS();
                    if (!sp.Done && sp.Progress > 0 && sp.Progress < 1)
                    {
                        content2.Add(
                            VStack().W(10).Grow()
                                .Children(
                                    pname,
                                    ProgressIndicator().Progress(sp.Progress * 100)
                                )
                                );
                    }
                    else if (sp.Done)
                    {
                        content2.Add(
                            pname);
                        content2.Add(Icon(UIcons.Check_Circle, color: "var(--tss-success-background-color)").Class("chat-process-done"));
                    }
                    else
                    {
                        content2.Add(
                            VStack().W(10).Grow()
                                .Children(
                                    pname,
                                    ProgressIndicator().Indeterminated()
                                )
                                );
                    }
                    item.As<HTMLElement>().parentElement.replaceChild(
                        content2.Render(),
                        item);
                }
                else
                {
                    // A marker whose id is missing or unknown is shown as a finished card with
                    // just its name.
                    var content3 = HStack()
                        .Class("chat-process-card")
                        .AlignItemsCenter();
                    var pname = TextBlock(process).SemiBold()
                            .Class("chat-process-name")
                            .Ellipsis()
                            .WS();
                    content3.Add(
                        pname);
                    content3.Add(Icon(UIcons.Check_Circle, color: "var(--tss-success-background-color)").Class("chat-process-done"));
                    item.As<HTMLElement>().parentElement.replaceChild(
                        content3.Render(),
                        item);
                }
            }
            return div.innerHTML;
        }

        private static string AppendExtraLineIfNeed(string value)
        {
            return value;
        }
        /// <summary>
        /// Showdown converts the markdown to HTML and DOMPurify sanitizes it; _showdown must have
        /// been set by LoadLibraries.
        /// </summary>
        public static string ConvertMarkdown(string text)
        {
            var md = Script.Write<string>(@"DOMPurify.sanitize({0}.makeHtml({1}))", _showdown, text);
            return md;
        }

        /// <summary>
        /// Assistant text is always converted from markdown and gets reference buttons. User text
        /// is converted only when it contains a code fence, and is otherwise shown as plain text. A
        /// message about a specific item shows that item's label above the text. The copy button
        /// copies the stored text, and for the assistant also its HTML.
        /// </summary>
        public static IComponent RenderMessage(ChatMetadata forChat, ChatAI_Message msg, SettableObservable<UID128AndPage> viewingNode,
            bool hasMoreMessagesAfter)
        {
            var isAssistant = msg.Author == AssistantAuthor;
            var text = msg.Text;

            IComponent content;
            if (isAssistant)
            {
                text = ConvertMarkdown(text);
                content = ReplacePageReferences(text, viewingNode, msg.References, forChat.ChattingAbout);
            }
            else
            {
                if (text.Contains("```"))
                {
                    text = ConvertMarkdown(text);
                    content = TextBlock(text, true, true).BreakSpaces();
                }
                else
                {
                    content = TextBlock(text, isAssistant, true).BreakSpaces();
                }
            }

            var msgComponent = UID128.IsNull(msg.ChattingAbout) ? content.Class("chat-message").W(10).Grow().PL(8).PT(6).PB(8) :
                VStack().W(10).Grow().PL(8).PB(8).Children(
                        AsLabels(new UID128[] { msg.ChattingAbout }, null, null, null, TextSize.Small, (lb, view) => RenderLabel(lb, view, viewingNode)),
                        content.Class("chat-message").WS());

            return
                HStack()
                .WS()
                .Children(
                    If(isAssistant,
                        Image(forChat?.AIAssistantTemplate?.Image ?? "./assets/img/icons/ai.svg").W(32).H(32)
                            .Circle().Class("chat-image").Contain(),
                        Image(Nodes._UserRenderer.GetUserPhotoUrl(msg.Author)).W(32).H(32)
                        .Circle().Class("chat-image").Contain()),
                    msgComponent,
                    Button("").SetIcon(UIcons.Copy).Class("chat-copy").OnClick(
                        () => ElectronBridge.CopyToClipboard(msg.Text, true, t("Copied!"), isAssistant ? text : null)
                        )
                )
                .Class("chat-bubble")
                .Class(
                    isAssistant
                    ? "chat-bubble-assistant"
                    : "chat-bubble-user"
                );
        }

        /// <summary>
        /// Replaces "[n]" and "Reference Number: n" markers with buttons. When n is a key of
        /// references, the button opens that reference's item and page and is labelled [k, page],
        /// where k numbers items by first appearance. For example, reference 3 to item A page 5 and
        /// reference 7 to item B page 2, with text "[7] then [3]", give [1, 2] and [2, 5], plus a
        /// legend of k to item labels. Other numbers are read as a page of the viewed item, or else
        /// of the first chattingAbout item.
        /// </summary>
        private static IComponent ReplacePageReferences(string text, SettableObservable<UID128AndPage> viewingNode,
                Dictionary<int, ChatAI_Reference> references, UID128[] chattingAbout)
        {
            var regex = new H5.Core.es5.RegExp(@"\[(\d+)\]", "gmi");
            var regex2 = new H5.Core.es5.RegExp(@"Reference Number: (\d+)", "gmi");
            text = Script.Write<string>(@"{0}.replaceAll({1},{2})", text,
                    regex, "<a class='page-link' id='page-$1'>...</a>");
            text = Script.Write<string>(@"{0}.replaceAll({1},{2})", text,
                    regex2, "<a class='page-link' id='page-$1'>...</a>");
            var content = TextBlock(text, true, true).BreakSpaces();

            var div = content.Render();

            // Without references or chattingAbout items, the anchors are left as they are.
            if (references == null && (chattingAbout == null || chattingAbout.Length == 0))
                return Raw(div);

            var pageLinks = div.querySelectorAll(".page-link");
            var order = new Dictionary<UID128, int>();

            try
            {
                foreach (var item in pageLinks)
                {
                    // Markers inside code blocks are not turned into buttons.
                    if (IsInCode(item.As<HTMLElement>()))
                        continue;

                    var pageNumber = int.Parse(item.As<HTMLElement>().id.Substring("page-".Length));
                    UID128AndPage target;
                    string text2;
                    if (references != null &&
                        references.TryGetValue(pageNumber, out var r))
                    {
                        target = new UID128AndPage(r.UID, r.Page);
                        if (!order.TryGetValue(r.UID, out var nn))
                        {
                            nn = order.Count + 1;
                            order[r.UID] = nn;
                        }
                        text2 = $"[{nn}, {r.Page}]";

                    }
                    else
                    {
                        var uid128 = viewingNode.Value?.UID;
                        if (UID128.IsNull(uid128))
                            uid128 = chattingAbout[0];
                        target = new UID128AndPage(uid128, pageNumber);
                        text2 = t($"Page {pageNumber}");
                    }

                    var button = Button(text2)
                        .Tiny()
                        .Class("page-btn")
                        .OnClick(() => viewingNode.Value = target)
                        .Compact()
                        .NoMinSize()
                        .NoPadding()
                        .NoMargin();

                    item.As<HTMLElement>().parentElement.replaceChild(
                        button.Render(), item);
                }

                if (order.Count > 0)
                {
                    div.appendChild(Br(_()));
                    foreach (var item in order.OrderBy(kv => kv.Value))
                    {
                        div.appendChild(
                               HStack()
                               .WS()
                               .AlignItemsCenter()
                               .NoWrap()
                               .Children(
                                   TextBlock($"[{item.Value}]").PR(8).Tiny().PT(2),
                                   AsLabels(new UID128[] { item.Key }, null, null, null, TextSize.Small, (lb, view) => RenderLabel(lb, view, viewingNode))
                                   )
                               .Render());
                    }
                }
            }
            catch (Exception e)
            {
                // Any failure is logged, and the element is returned as far as it was processed.
                console.log("Error fixing references from html",
                    e.ToString(), text, references, chattingAbout);
            }
            return Raw(div);
        }

        /// <summary>
        /// True when any ancestor is a CODE element; the element itself is not checked.
        /// </summary>
        private static bool IsInCode(HTMLElement el)
        {
            while (el.parentElement != null)
            {
                el = el.parentElement;
                if (el.nodeName == "CODE")
                    return true;
            }
            return false;
        }
        /// <summary>
        /// Clicking a space label opens its node preview; any other label opens the item beside the
        /// chat at page 1. The style decides between the custom renderer and the default one. An
        /// image-only style loads the node first to take its image.
        /// </summary>
        private static IComponent RenderLabel(LabelData data, INodeStyle view, SettableObservable<UID128AndPage> viewingNode)
        {
            void onClick()
            {
                if (data.NodeType == "_Space")
                {
                    NodePreview.For(data.UID);
                }
                else
                {
                    viewingNode.Value = new UID128AndPage(data.UID, 1);
                }
            }
            if (view is INodeCustomStyle inis && view is INodeImageStyle inis2)
            {
                return DefaultRendererWithCustomStyle(inis, inis2, data, onClick: onClick);
            }
            else if (view is INodeCustomStyle inis1)
            {
                return DefaultRendererWithCustomStyle(inis1, null, data, onClick: onClick);
            }
            else if (view is INodeImageStyle inis3)
            {
                return Defer(async () =>
                {
                    var n = await GetCachedNodeTask(data.UID);
                    var i = inis3.GetImage(n);

                    if (!string.IsNullOrWhiteSpace(i))
                    {
                        data.Image = i;
                    }

                    return DefaultRenderer(data,
                        onClick: onClick);
                });
            }
            else
            {
                return DefaultRenderer(data,
                    onClick: onClick);
            }
        }
    }
}
