/*
 * Shows an assistant bubble next to text the user selects in hooked documents, and turns the
 * bubble's actions into one-shot chat runs shown in a modal. HookSelectionHandler attaches a
 * selectionchange listener once per document. HandleSelection then shows or hides the bubble, and
 * ShowAIAssitentBubble positions it and sends its click to HandleAIBubbleClick, which builds the
 * action menu in a tooltip. Most menu actions call RunChatOnText, which creates a chat, posts a
 * prompt, renders the streamed reply parts from the websocket in index order and can write the
 * result back into the selection. The static fields _aiBubble, _aiBubbleButton, _aiBubbleTimeout,
 * _aiBubbleScrollListener and _ignoreScrollEvents are shared by every hooked document.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Threading.Tasks;
using H5;
using H5.Core;
using static H5.Core.dom;
using Document = H5.Core.dom.Document;
using static TNT.T;
using Tesserae;
using UID;
using Mosaik.API;
using Mosaik.FrontEnd;
using Mosaik.FrontEnd.Desktop;
using Mosaik.Components.Data;
using Mosaik.Schema;

#pragma warning disable CA1416

using static Tesserae.UI;
using Mosaik.Helpers;

namespace Mosaik.Components
{
    public partial class ChatAIView
    {
        /// <summary>
        /// Creates a chat for the assistant picked in the dropdown, reloads the chat list and only
        /// then makes the new chat the selected one.
        /// </summary>
        private async Task CreateNewEmptyChat()
        {
            // The dropdown may not exist yet, so a null result falls back to the template saved in
            // interface settings; if that is also null, NewChat receives null.
            var selectedAssistant = _dropdownAIAssistantTemplate?.GetSelectedAIAssistantTemplate();
            if (selectedAssistant == null)
            {
                selectedAssistant = App.InterfaceSettings.SelectedAIAssistantTemplate?.UID;
            }
            var chat = await ChatAI.NewChat(selectedAssistant);
            await LoadChats();
            _selectedChat.Value = chat;
            // Logs one signal per new chat, with a count of 1.
            Mosaik.API.Aggregated.UserSignals.LogUserSignal(Signals.ChatAI_NewChat, 1);
        }

        #region In browser popup

        /// <summary>
        /// Runs one prompt in a fresh chat and streams the reply into a modal. With a selection,
        /// "Use text" writes the reply into it; if afterSelection is false the selection is
        /// replaced first, otherwise the reply is inserted at the selection start. Without a
        /// selection, "Go to chat" opens the chat. Closing the modal before the reply ends cancels
        /// it.
        /// </summary>
        private static async Task RunChatOnText(string inputPrompt, Selection selection = null, bool afterSelection = false)
        {
            // The libraries are awaited before the modal is built, so nothing is shown until
            // LoadLibraries completes.
            await LoadLibraries();
            var header = HStack().WS().AlignItemsCenter();
            // The modal has no title; the header holds only the thinking or done indicator, which
            // the isDone observer replaces. LightDismiss lets a click outside close it, and that
            // also runs the OnHide handler below.
            var modal = Modal(null)
                .W(600)
                .H(350)
                .LightDismiss()
                .ShowCloseButton()
                .SetHeader(header)
                .Draggable()
                .Show();
            // Window scrolls are ignored while the modal is open, so the selection bubble does not
            // move.
            _ignoreScrollEvents = true;
            // isDone is the single switch between the streaming and finished states; button
            // visibility, enabled state and the header all follow it through the observer below.
            var isDone = new SettableObservable<bool>(false);
            // chat stays null until NewChat returns and is reassigned by Rewrite; the OnHide
            // handler, Stop, Go to chat and the websocket filter all read its current value
            // through the closure.
            ChatMetadata? chat = null;
            // Closing the modal restores scroll handling and cancels the chat only if the reply is
            // still running. If the modal closes before NewChat returns, chat is null and nothing
            // is cancelled.
            modal.OnHide(_ => {
                _ignoreScrollEvents = false;
                if (!isDone.Value && chat != null)
                {
                    ChatAI.CancelChat(chat.UID).FireAndForget();
                }
            });

            // Starts empty; the streamingMessage observer later sets its Text to the "..."
            // placeholder or its HTML to the rendered reply. Copy and Use text read it back.
            var textBlock = TextBlock("");
            // Buttons are added in the order Copy, Rewrite, then either Use text or Go to chat,
            // and Stop last.
            var actions = HStack().WS().AlignItemsCenter().NoWrap().JustifyContent(ItemJustify.Between);
            var btnCopy = Button(t("Copy")).Compact().SetIcon(UIcons.Copy);
            var btnRegenerate = Button(t("Rewrite")).Compact().SetIcon(UIcons.Sync);
            var btnUse = Button(t("Use text")).Compact().SetIcon(UIcons.Check);
            var btnStop = Button(t("Stop")).Compact().SetIcon(UIcons.Playback_Stop);
            var btnContinueOnChat = Button(t("Go to chat")).Compact().SetIcon(UIcons.Comments);
            // Setting isDone here switches the modal to the finished state at once, even though
            // more parts may still arrive.
            btnStop.OnClick(() =>
            {
                // chat is null until NewChat returns. Stop is visible from the start, so clicking
                // it that early throws.
                ChatAI.CancelChat(chat.UID).FireAndForget();
                isDone.Value = true;
            });
            modal.Content(
                VStack()
                .S()
                .Children(
                    VStack().ScrollY().Children(textBlock.WS()).WS().H(10).Grow(),
                    actions)
            );
            actions.Add(btnCopy);
            actions.Add(btnRegenerate);
            // Copies both the plain text and the HTML of the rendered reply.
            btnCopy.OnClick(() => ElectronBridge.CopyToClipboard(textBlock.Text, true, t("Copied!"), textBlock.HTML));
            // While streaming, the result buttons are faded and disabled and Stop is visible; when
            // done, they are shown and enabled and Stop collapses.
            isDone.Observe(d =>
            {
                if (d)
                {
                    btnCopy.Show();
                    btnRegenerate.Show();
                    btnUse.Show();
                    btnContinueOnChat.Show();
                    btnStop.Collapse();
                }
                else
                {
                    btnCopy.LightFade();
                    btnRegenerate.LightFade();
                    btnUse.LightFade();
                    btnContinueOnChat.LightFade();
                    btnStop.Show();
                }

                btnCopy.IsEnabled = d;
                btnRegenerate.IsEnabled = d;
                btnUse.IsEnabled = d;
                btnContinueOnChat.IsEnabled = d;
                // When the observer runs before NewChat returns, chat is null and GetThinkingText
                // falls back to the default icon.
                header.Children(d ? GetDoneText() : GetThinkingText(chat));
            });

            // The caller passes a selection only when it is editable, so Use text appears only
            // then; otherwise the reply can be copied or opened in the chat view.
            if (selection != null)
            {
                actions.Add(btnUse);
                btnUse.OnClick(() =>
                {
                    // The range is read when Use text is clicked, not when the action started.
                    var range = selection.getRangeAt(0);
                    if (!afterSelection)
                    {
                        range.deleteContents();
                    }
                    // The reply's rendered HTML is parsed into a detached div so its child nodes
                    // can be moved into the document range.
                    var fragment = DIV();
                    fragment.innerHTML = textBlock.HTML;
                    // Nodes are inserted in reverse because insertNode places each one at the
                    // range start, so reverse order keeps the original order.
                    foreach (var item in fragment.childNodes.Cast<H5.Core.dom.Node>().Reverse())
                    {
                        range.insertNode(item);
                    }
                    // isDone is already true when Use text is enabled, so the OnHide handler
                    // triggered here does not cancel the chat.
                    modal.Hide();
                });
            }
            else
            {
                actions.Add(btnContinueOnChat);
            }
            actions.Add(btnStop);


            // The first run uses the template chosen in interface settings, which may be null;
            // Rewrite falls back to the default assistant instead.
            var selectedAssistant = App.InterfaceSettings.SelectedAIAssistantTemplate?.UID;
            chat = await ChatAI.NewChat(selectedAssistant);

            // Remembers that DONE or FAIL arrived, so a plain part arriving afterwards keeps
            // isDone true.
            var receivedDone = false;

            // Maps a part index to its text. Key -1 holds the "..." placeholder until the first
            // real part, and key int.MaxValue, which sorts last and holds empty text, marks the
            // end. For example, parts 0 "Hel" and 1 "lo" followed by DONE give keys 0, 1 and
            // MaxValue, which render as "Hello" with no cursor.
            var streamingMessage = new ObservableDictionary<int, string>();
            // Keeps the processes announced by PROC parts by their id.
            var streamingProcesses = new Dictionary<int, ChatAI_Process>();
            streamingMessage.Clear();
            streamingProcesses.Clear();
            streamingMessage[-1] = "...";
            // Handles one streamed part; count is the part's index in the reply.
            Action<int, string> onMessageCompletionReceived = (count, msg) =>
            {
                // The first part of any kind removes the placeholder, so the reply replaces "..."
                // instead of being appended after it.
                if (streamingMessage.ContainsKey(-1))
                {
                    streamingMessage.Clear();
                    streamingProcesses.Clear();
                }
                // DONE and FAIL are handled the same way: both finish the run and add the end
                // marker.
                if (msg == "<DONE>")
                {
                    isDone.Value = true;
                    receivedDone = true;
                    streamingMessage[int.MaxValue] = "";
                }
                else if (msg == "<FAIL>")
                {
                    isDone.Value = true;
                    receivedDone = true;
                    streamingMessage[int.MaxValue] = "";
                }
                else if (msg.StartsWith("<PROC>"))
                {
                    var proc = Newtonsoft.Json.JsonConvert.DeserializeObject<ChatAI_Process>(
                        msg.Substring("<PROC>".Length));
                    streamingProcesses[proc.Id] = proc;
                    // The popup token carries only the id. ReplaceProcesses is not used here, so
                    // the token shows as text.
                    streamingMessage[count] = $"[PROCESS:{proc.Id}]";
                }
                else
                {
                    // Parts are keyed by index, so parts that arrive out of order still render in
                    // order.
                    streamingMessage[count] = msg;
                    isDone.Value = receivedDone;
                }
            };
            // Bound to the modal, so the subscription follows the modal's lifetime. Parts are
            // matched against the current chat, which changes when Rewrite runs.
            Websocket.Subscribe(modal, SocketMsgType.ChatAI, msg =>
            {
                // A message is chatUID§index§content. The split stops at three pieces, so a §
                // inside the content stays in it: "a§2§x§y" gives the content "x§y".
                var parts = msg.Split(new[] { '§' }, 3);
                var chatUID = new UID128(parts[0]);
                var partCount = int.Parse(parts[1]);
                var content = parts[2];

                // Parts of other chats, including the chat deleted by Rewrite, are dropped because
                // they no longer match the current chat.
                if (chatUID == chat?.UID)
                    onMessageCompletionReceived(partCount, content);
            });
            // Redraws the whole reply after each change to the dictionary.
            streamingMessage.Observe(dict =>
            {
                // An empty dictionary appears only briefly, after Clear, so the block is blanked.
                if (dict.Count == 0)
                {
                    textBlock.Text = "";
                    textBlock.RemoveClass("chat-thinking");
                }
                else if (streamingMessage.ContainsKey(-1))
                {
                    textBlock.Text = "...";
                    textBlock.Class("chat-thinking");
                }
                else
                {
                    // The end marker decides whether the streaming cursor is drawn.
                    var done = streamingMessage.ContainsKey(int.MaxValue);
                    streamingMessage.Remove(-1);
                    // The thinking style stays only while the single entry is still "...".
                    if (streamingMessage.Count > 1 || streamingMessage.First().Value != "...")
                    {
                        textBlock.RemoveClass("chat-thinking");
                    }
                    // Joins the parts in index order, each passed through AppendExtraLineIfNeed,
                    // converts the markdown to HTML and adds a ▮ cursor until the end marker
                    // arrives. With parts "Hel" and "lo" and no marker, it renders "Hello▮".
                    textBlock.HTML =
                            ConvertMarkdown(string.Join("", 
                                streamingMessage
                                    .OrderBy(kv => kv.Key)
                                    .Select(kv => AppendExtraLineIfNeed(kv.Value)))
                                + (done ? "" : "▮"));
                }
            });
            // The prompt is posted only after the subscription and the renderer are in place, so
            // the first reply parts have a handler.
            var messageUID = await ChatAI.PostMessage(chat.UID, inputPrompt, addToHistory: true);
            Analytics.Track(Analytics.EventType.ViewChatMessageWithSelectionContext);

            // Reads chat and messageUID when clicked, so after a Rewrite it opens the new chat
            // with its pending message.
            btnContinueOnChat.OnClick(() => Router.Navigate(DefaultRoutes.ChatAI.OpenChat(chat!.UID, pinToTop: false, pendingMessageUID: messageUID)));
            // Resets the reply to the placeholder and the streaming state, deletes the current
            // chat, then creates a new chat and posts the same prompt again; the button spins
            // until the new message is posted.
            btnRegenerate.OnClickSpinWhile(async () =>
            {
                streamingMessage.Clear();
                streamingProcesses.Clear();
                streamingMessage[-1] = "...";
                receivedDone = false;
                isDone.Value = false;
                // Rewrite deletes the old chat and starts a new one, so "Go to chat" uses the new
                // messageUID because the lambda reads the captured variable.
                await ChatAI.DeleteChat(chat!.UID);
                // When no template is chosen in interface settings, falls back to the default
                // assistant UID.
                chat = await ChatAI.NewChat(App.InterfaceSettings.SelectedAIAssistantTemplate?.UID ?? AIAssistantSettings.DefaultAIAssistantUID);
                messageUID = await ChatAI.PostMessage(chat.UID, inputPrompt, addToHistory: true);
            });
        }


        /// <summary>
        /// Header while streaming: the assistant's image, or the default AI icon when the chat or
        /// its template or image is null.
        /// </summary>
        private static IComponent[] GetThinkingText(ChatMetadata forChat) => new IComponent[]
            {
                Image(forChat?.AIAssistantTemplate?.Image ?? "./assets/img/icons/ai.svg").W(20).H(20).Cover(),
                TextBlock(t("Thinking...")).NoWrap().PL(8),
            };
        /// <summary>
        /// Header once the reply has ended, with a fixed check icon.
        /// </summary>
        private static IComponent[] GetDoneText() => new IComponent[]
            {
                Image("./assets/img/icons/check.svg").W(20).H(20),
                TextBlock(t("Done !")).NoWrap().PL(8),
            };
        #endregion

        #region AI BUBBLE and Selection
        /// <summary>
        /// True inside the note editor body or an input or textarea element.
        /// </summary>
        private static bool IsParentEditable(HTMLElement node)
        {
            // Walks from the node itself up through its ancestors; a null node returns false.
            while (node != null)
            {
                if (node.classList.contains("squire-editor-body"))
                {
                    return true;
                }
                // tagName is compared in upper case, the form it takes for HTML elements.
                if (node.tagName == "INPUT" || node.tagName == "TEXTAREA")
                {
                    return true;
                }
                node = node.parentElement;
            }
            return false;
        }

        /// <summary>
        /// Selections inside search boxes or Tesserae text boxes get no bubble.
        /// </summary>
        static bool IsAreaNotForAI(HTMLElement node)
        {
            // Same walk as IsParentEditable, but checking the container classes of search boxes
            // and text boxes.
            while (node != null)
            {
                if (node.classList.contains("search-box-container"))
                {
                    return true;
                }
                if (node.classList.contains("tss-textbox-container"))
                {
                    return true;
                }
                node = node.parentElement;
            }
            return false;
        }

        /// <summary>
        /// Creates the floating bubble with no chat and appends it to the body. The element and its
        /// Button are stored together, and HideAIAssitentBubble clears both together.
        /// </summary>
        private static void InitializeBubble()
        {
            var bubbleButton = GetAIBubble(null);
            var bubble = bubbleButton.Render();
            document.body.appendChild(bubble);
            _aiBubble = bubble;
            _aiBubbleButton = bubbleButton;
        }

        /// <summary>
        /// Makes a separate bubble for a given chat to place inline. Its transform is reset to the
        /// origin, so it sits where it is embedded instead of at the sidebar position.
        /// </summary>
        public static Button GetAIBubbleForEmbedding(ChatMetadata forChat)
        {
            var bubbleButton = GetAIBubble(forChat);
            bubbleButton.Class("ai-bubble-inline").Show();
            bubbleButton.Render().style.transform = $"translate(0px, 0px)";
            return bubbleButton;
        }
        /// <summary>
        /// Builds a 28 by 28 round button with the assistant's image, or the default AI icon when
        /// there is none.
        /// </summary>
        internal static Button GetAIBubble(ChatMetadata forChat)
        {
            var result = Button("")
            .Class("ai-bubble")
            .W(28).H(28)
            .NoMinSize()
            .ReplaceContent(
                Image(forChat?.AIAssistantTemplate?.Image ?? "./assets/img/icons/ai.svg")
                    .Circle().Cover()
                    .W(28).H(28));
            var bubble = result.Render();
            DOMRect parentBoundsRect;
            // When the sidebar reports its AI position, the bubble starts there; otherwise it gets
            // no transform.
            if (App.Sidebar.TryGetAIPosition(out parentBoundsRect))
            {
                bubble.style.transform = $"translate({parentBoundsRect.left}px, {parentBoundsRect.top}px)";
            }
            bubble.classList.add("tss-fade");
            bubble.classList.add("first-time"); // Adding first-time to avoid the oppening animation of the button
            return result;
        }

        /// <summary>
        /// Fades the bubble out, then removes it from the DOM after 5 s. Showing it again within
        /// that time clears the timer and keeps the element.
        /// </summary>
        private static void HideAIAssitentBubble()
        {
            // Does nothing when no bubble exists.
            if (_aiBubble is not null)
            {
                // The previous removal timer is cleared first, so at most one removal is pending.
                window.clearTimeout(_aiBubbleTimeout);
                _aiBubble.classList.remove("tss-show");
                _aiBubbleTimeout = window.setTimeout((_) =>
                {
                    // After removal both fields are null, so the next ShowAIAssitentBubble builds
                    // a new bubble through InitializeBubble.
                    _aiBubble.remove();
                    _aiBubble = null;
                    _aiBubbleButton = null;
                }, 5000);
            }
        }
        #endregion
        #region More features
        /// <summary>
        /// The public and internal overloads all lead to the array form; a single iframe becomes a
        /// one-element array, and a null iframe becomes a null array.
        /// </summary>
        public static void HookSelectionHandler(Document doc)
        {
            HookSelectionHandler(doc, false, (HTMLIFrameElement)null);
        }
        public static void HookSelectionHandler(Document doc, HTMLIFrameElement iframe)
        {
            HookSelectionHandler(doc, false, iframe == null ? null : new HTMLIFrameElement[] { iframe });
        }
        public static void HookSelectionHandler(Document doc, HTMLIFrameElement[] iframes)
        {
            HookSelectionHandler(doc, false, iframes);
        }
        internal static void HookSelectionHandler(Document doc, bool isNote = false, HTMLIFrameElement iframe = null)
        {
            HookSelectionHandler(doc, isNote, iframe == null ? null : new HTMLIFrameElement[] { iframe });
        }

        /// <summary>
        /// isNote and iframes are captured for this document and passed on with each of its
        /// selection changes.
        /// </summary>
        internal static void HookSelectionHandler(Document doc, bool isNote = false, HTMLIFrameElement[] iframes = null)
        {
            // The feature flag is checked when hooking and again on each event, so turning chat
            // off later also stops the bubble.
            if (!App.InterfaceSettings.HasChatAI) return;
            // The marker property keeps a document from being hooked twice; its value does not
            // matter.
            if (doc.HasOwnProperty("hookedChatAI")) return;
            doc["hookedChatAI"] = null;
            doc.addEventListener("selectionchange", (e) =>
            {
                if (!App.InterfaceSettings.HasChatAI) return;
                HandleSelection(doc, doc.getSelection(), isNote, iframes);
            });
        }

        /// <summary>
        /// Decides on each selection change whether the bubble should be shown for the current
        /// selection or hidden.
        /// </summary>
        private static void HandleSelection(Document doc, Selection selection, bool isNote, HTMLIFrameElement[] iframes)
        {
            // Only a single non-empty range shows the bubble.
            if (selection.isCollapsed || selection.rangeCount != 1)
            {
                HideAIAssitentBubble();
                return;
            }

            // Text is extracted before the area check, so a whitespace-only selection hides the
            // bubble just like an empty one.
            var text = GetTextFromSelection(selection);

            // The area check starts at the anchor node's parent; a null parent counts as an
            // allowed area.
            if (string.IsNullOrWhiteSpace(text) || IsAreaNotForAI(selection.anchorNode.parentElement))
            {
                HideAIAssitentBubble();
                return;
            }
            ShowAIAssitentBubble(doc, selection, isNote, iframes);
        }

        /// <summary>
        /// Returns the selected text from the first range only; HandleSelection allows only
        /// single-range selections.
        /// </summary>
        private static string GetTextFromSelection(Selection selection)
        {
            // Text blocks that are not selectable are dropped from the cloned range, so their text
            // is not sent to the model. The live page is not changed.
            var range = selection.getRangeAt(0);
            var fragments = range.cloneContents();
            // remove all syntax highlight (.tss-textblock) and repleaced with texts
            var nodes = fragments.querySelectorAll(".tss-textblock");
            // querySelectorAll returns a static list, so removing nodes while iterating does not
            // skip any.
            foreach (var item in nodes)
            {
                if (!item.As<HTMLElement>().classList.contains("tss-textblock-selectable"))
                    item.As<HTMLElement>().@remove();
            }
            var text = fragments.textContent;
            return text;
        }

        /// <summary>
        /// Shows the shared bubble for this selection, positions it and ties its scroll handling
        /// and click to this document and selection.
        /// </summary>
        private static void ShowAIAssitentBubble(Document doc, Selection selection, bool isNote, HTMLIFrameElement[] iframes)
        {
            // A bubble that is fading out still exists; it is reused, and clearing its timer below
            // keeps it from being removed.
            if (_aiBubble is null)
            {
                InitializeBubble();
            }
            else
            {
                _aiBubble.classList.remove("first-time"); // Removing first-time to avoid the oppening animation of the button
            }
            // tss-show fades the bubble in; HideAIAssitentBubble removes the class to fade it out.
            _aiBubble.classList.add("tss-show");
            window.clearTimeout(_aiBubbleTimeout);
            // The range is captured once, and each scroll reposition reads its current bounds.
            var range = selection.getRangeAt(0);
            // The bubble is placed 4 px below the selection. A zero rect, which some hidden or
            // special ranges report, falls back to the parent element. When the position is off
            // screen it is clamped to the bottom or top edge and shifted 28 px left. Each iframe's
            // offset is added in turn, which is correct for one level of nesting.
            Action refreshPosition = () =>
            {
                // The rect is in the viewport of the selection's own document, so offsets are
                // added below when it lives inside iframes.
                var bounds = range.getBoundingClientRect().As<DOMRect>();
                if (bounds.x == 0 && bounds.y == 0 && bounds.width == 0 && bounds.height == 0)
                {
                    var element = selection.anchorNode?.parentElement;
                    if (element != null)
                    {
                        bounds = element.getBoundingClientRect().As<DOMRect>();
                    }
                    else
                    {
                        // Without a usable rect or parent element, the bubble stays where it was.
                        return;
                    }
                }
                if (iframes != null)
                {
                    foreach (var iframe in iframes)
                    {
                        var offset = iframe.getBoundingClientRect().As<DOMRect>();
                        bounds = new DOMRect(bounds.x + offset.x, bounds.y + offset.y, bounds.width, bounds.height);
                    }
                }
                // With innerHeight 720 and a selection bottom of 700, y is 704 and stays. With a
                // bottom of 730, y would be 734, so it becomes 692 and x moves 28 px left.
                var y = bounds.bottom + 4;
                var x = bounds.left;
                if (y > window.innerHeight)
                {
                    x -= 28;
                    y = window.innerHeight - 28;
                }
                else if (y < 0)
                {
                    x -= 28;
                    y = 0;
                }
                // Only the transform moves the bubble.
                _aiBubble.style.transform = $"translate({x}px, {y}px)";
                _aiBubble.classList.remove("first-time");
            };
            // Each call has its own debounce handle, captured by the listener created below.
            double refreshPositionTimeout = 0;
            // Each call replaces the capturing scroll listener and the click handler of the
            // previous selection. Scroll repositioning is debounced by 10 ms.
            window.removeEventListener("scroll", _aiBubbleScrollListener, true);
            // The listener is kept in a static field so the next call can remove it. Listening in
            // the capture phase on window also catches scrolls of inner containers, because scroll
            // events do not bubble.
            window.addEventListener("scroll", _aiBubbleScrollListener = (ev) =>
            {
                if (_ignoreScrollEvents) return;
                clearTimeout(refreshPositionTimeout);
                if (_aiBubble != null)
                {
                    _aiBubble.classList.add("first-time"); // Adding first-time to avoid the oppening animation of the button
                    refreshPositionTimeout = setTimeout((_) => refreshPosition(), 10);
                }
            }, true);
            // Positions the bubble right away, without waiting for a scroll.
            refreshPosition();
            _aiBubbleButton.OnClick(() =>
            {
                HandleAIBubbleClick(_aiBubbleButton, doc, selection, isNote);
            });
            // Raises the bubble above the current top layer so it stays visible over open modals.
            _aiBubble.style.zIndex = Layers.AboveCurrent();
        }

        /// <summary>
        /// Builds the action menu for the selection under the bubble and shows it below the bubble.
        /// </summary>
        private static void HandleAIBubbleClick(Button aiBubbleButton, Document doc, Selection selection, bool isNote)
        {
            // hide is assigned by Tippy.ShowFor at the end; the helpers below call it only on a
            // click, after that assignment.
            Action hide = null!;
            // Editability is judged from the anchor node's parent, using the same walk as
            // IsParentEditable.
            var isEditable = IsParentEditable(selection.anchorNode.parentElement);
            var actions = VStack()
                .W(380)
                .MaxHeight(350.px())
                .ScrollY()
                .Class("ai-action-list");
            // The text is read again when the bubble is clicked, so the menu uses the selection as
            // it is now.
            var text = GetTextFromSelection(selection);
            // Only editable selections can be rewritten in place. Other actions still run, but
            // without "Use text".
            var selectionIfEditable = isEditable ? selection : null;

            // Hides the bubble and the menu, then runs the action.
            void Execute(Action action)
            {
                HideAIAssitentBubble();
                hide();
                action();
            }

            // Also closes every node preview before the action navigates or opens a new note.
            void ExecuteAndCollapse(Action action)
            {
                HideAIAssitentBubble();
                hide();
                NodePreview.CloseAll();
                action();
            }

            // The task argument is created before this body runs, so RunChatOnText has already
            // started, up to its first await, when the menus are hidden. hideOther closes an open
            // submenu, and the task keeps running without being awaited.
            void ExecuteAndHide(Task task, Action hideOther = null)
            {
                HideAIAssitentBubble();
                hide();
                hideOther?.Invoke();
                task.FireAndForget();
            }

            // Copy, Search and New Note are offered for every selection.
            actions.Add(
                AIActionButton(UIcons.Copy, t("Copy"), (_) => Execute(() => ElectronBridge.CopyToClipboard(text, true, t("Copied!"), null))));
            actions.Add(
                AIActionButton(UIcons.Target, t("Search"), (_) => ExecuteAndCollapse(() => Router.Navigate(DefaultRoutes.SearchFor(new SearchRequest(text))))));
            actions.Add(
                AIActionButton(UIcons.File_Add, t("New Note"), (_) => ExecuteAndCollapse(() => NewNoteAsync(text).FireAndForget())));
            // The rewriting actions appear only for editable selections, since their result
            // replaces or extends the selected text.
            if (isEditable)
            {
                actions.Add(AISectionHeader(t("Edit or review selection")));
                actions.Add(
                    AIActionButton(UIcons.Edit, t("Improve writing"), (_) => ExecuteAndHide(
                        RunChatOnText(ActionPrompts.ImproveWriting(text), selectionIfEditable))));
                actions.Add(AIActionButton(UIcons.Spellcheck, t("Fix spelling & grammar"), (_) => ExecuteAndHide(
                    RunChatOnText(ActionPrompts.FixSpelling(text), selectionIfEditable))));
                actions.Add(AIActionButton(UIcons.Reduce_Text,
                    t("Make shorter"), (_) => ExecuteAndHide(RunChatOnText(ActionPrompts.MakeShorter(text), selectionIfEditable))));
                actions.Add(AIActionButton(UIcons.Wrap_Text,
                    t("Make longer"), (_) => ExecuteAndHide(RunChatOnText(ActionPrompts.MakeLonger(text), selectionIfEditable))));
                // Opens a submenu to the left of the clicked row; ShowFor sets hide2, and each
                // choice passes it on so the submenu closes too.
                actions.Add(AIActionButton(UIcons.Sparkles, t("Change tone"), b =>
                {
                    var list2 = VStack()
                    .W(380)
                    .MaxHeight(350.px())
                    .ScrollY()
                    .Class("ai-action-list");
                    Action hide2 = null!;
                    // Each tone sends the same text with a different tone phrase to
                    // ActionPrompts.ChangeTone.
                    list2.Add(AIActionButton(UIcons.Face_Smile, t("Funny"), _ => ExecuteAndHide(RunChatOnText(ActionPrompts.ChangeTone(text, "a funny one"), selectionIfEditable), hide2)));
                    list2.Add(AIActionButton(UIcons.Face_Meh, t("Serious"), _ => ExecuteAndHide(RunChatOnText(ActionPrompts.ChangeTone(text, "a serious one"), selectionIfEditable), hide2)));
                    list2.Add(AIActionButton(UIcons.Briefcase, t("Professional"), _ => ExecuteAndHide(RunChatOnText(ActionPrompts.ChangeTone(text, "a professional one"), selectionIfEditable), hide2)));
                    list2.Add(AIActionButton(UIcons.Mug_Hot, t("Casual"), _ => ExecuteAndHide(RunChatOnText(ActionPrompts.ChangeTone(text, "a casual one"), selectionIfEditable), hide2)));
                    list2.Add(AIActionButton(UIcons.User_Friends, t("Friendly"), _ => ExecuteAndHide(RunChatOnText(ActionPrompts.ChangeTone(text, "a friendly one"), selectionIfEditable), hide2)));
                    list2.Add(AIActionButton(UIcons.User_Remove, t("Unfriendly"), _ => ExecuteAndHide(RunChatOnText(ActionPrompts.ChangeTone(text, "an unfriendly one"), selectionIfEditable), hide2)));
                    list2.Add(AIActionButton(UIcons.Edit, t("Poetic"), _ => ExecuteAndHide(RunChatOnText(ActionPrompts.ChangeTone(text, "a poetic one"), selectionIfEditable), hide2)));
                    Tippy.ShowFor(b, list2, out hide2, placement: TooltipPlacement.LeftEnd, theme: "ai-actions", allowHTML: true);
                }));
                actions.Add(AIActionButton(UIcons.Feather, t("Simplify language"),
                    _ => ExecuteAndHide(RunChatOnText(ActionPrompts.SimplifyLanguage(text), selectionIfEditable))));
                actions.Add(AIActionButton(UIcons.Pen_Field, t("Paraphrase"),
                    _ => ExecuteAndHide(RunChatOnText(ActionPrompts.Paraphrase(text), selectionIfEditable))));
                // afterSelection is true, so Use text keeps the selection and inserts the reply at
                // its start.
                actions.Add(AIActionButton(UIcons.Edit_Pencil, t("Continue writing"), _ => ExecuteAndHide(
                    RunChatOnText(ActionPrompts.ContinueWriting(text), selectionIfEditable, afterSelection: true))));
            }
            // The generating actions are offered for every selection; when it is not editable,
            // selectionIfEditable is null and the modal shows Go to chat instead of Use text.
            actions.Add(AISectionHeader(t("Generate from selection")));
            actions.Add(AIActionButton(UIcons.Memo, t("Sumarize"),
                        _ => ExecuteAndHide(RunChatOnText(ActionPrompts.Sumarize(text), selectionIfEditable))));
            actions.Add(AIActionButton(UIcons.List_Timeline, t("List key points"),
                        _ => ExecuteAndHide(RunChatOnText(ActionPrompts.ListKeyPoints(text), selectionIfEditable))));
            actions.Add(AIActionButton(UIcons.Earth_Americas, t("Translate"), bl =>
            {
                // The translate submenu works like the tone submenu; hide3 closes it after a
                // choice.
                Action hide3 = null!;
                var list3 = VStack()
                    .W(380)
                    .MaxHeight(350.px())
                    .ScrollY()
                    .Class("ai-action-list");
                // Only languages with a positive order are offered: higher order first, then by
                // name.
                foreach (var item in Enum.GetValues(typeof(Language)).Cast<Language>()
                        .Where(l => GetLanguageOrder(l) > 0)
                        .OrderByDescending(l => GetLanguageOrder(l))
                        .ThenBy(l => l.ToString())
                    )
                {
                    // Each button captures its own language, since the foreach variable is a new
                    // variable on each pass.
                    list3.Add(
                            AIActionButtonLanguage(item, 
                                (_) => ExecuteAndHide(
                                    RunChatOnText(ActionPrompts.Translate(text, item),
                                        selectionIfEditable), hide3))
                        );
                }
                Tippy.ShowFor(bl, list3, out hide3, placement: TooltipPlacement.LeftEnd, theme: "ai-actions", allowHTML: true);
            }));
            actions.Add(AIActionButton(UIcons.Educan, t("Explain"),
                        _ => ExecuteAndHide(RunChatOnText(ActionPrompts.Explain(text), selectionIfEditable))));
            // ShowFor also sets hide, which every helper above uses.
            Tippy.ShowFor(aiBubbleButton, actions, out hide, placement: TooltipPlacement.BottomStart, theme: "ai-actions", allowHTML: true);
        }

        /// <summary>
        /// Creates an empty note and reads its node back to get its current label and Icon. It then
        /// updates the note with those values and the selected text, and opens its preview.
        /// </summary>
        private static async Task NewNoteAsync(string text)
        {
            var noteUID = await Notes.NewAsync(null);
            var latestNode = await Mosaik.API.Nodes.GetAsync(noteUID);
            await Notes.UpdateAsync(noteUID, Labels.Get(latestNode, _NoteRenderer._labelFieldStatic), text,
                latestNode.GetString("Icon"));
            NodePreview.For(noteUID);
        }

        /// <summary>
        /// Sort weight for the translate menu. 100 marks the main languages, 10 the secondary ones,
        /// 1 the regional variants, and -1 means the language is hidden.
        /// </summary>
        internal static int GetLanguageOrder(Language l) => l switch
        {
            Language.English => 100,
            Language.English_British => 100,
            Language.Portuguese_Portugal => 100,
            Language.French => 100,
            Language.German => 100,
            Language.Portuguese_Brazil => 100,
            Language.Spanish => 100,
            Language.Spanish_Spain => 100,
            Language.Chinese => 100,
            Language.Afrikaans => 10,
            Language.Bulgarian => 10,
            Language.Croatian => 10,
            Language.Czech => 10,
            Language.Danish => 10,
            Language.Dutch => 10,
            Language.Estonian => 10,
            Language.Finnish => 10,
            Language.Italian => 10,
            Language.Japanese => 10,
            Language.Korean => 10,
            Language.Latvian => 10,
            Language.Lithuanian => 10,
            Language.Malay => 10,
            Language.Norwegian_Bokmal => 10,
            Language.Polish => 10,
            Language.Romanian => 10,
            Language.Russian => 10,
            Language.Slovak => 10,
            Language.Slovenian => 10,
            Language.Swedish => 10,
            Language.Turkish => 10,
            Language.Ukrainian => 10,
            Language.Chinese_Simplified => 10,
            Language.Chinese_Traditional => 10,
            Language.Chinese_Taiwan => 10,
            Language.Amharic => 10,
            Language.Amharic_Ethiopia => 10,
            Language.Esperanto => 10,
            Language.Esperanto_International => 10,
            Language.Filipino_Philippines => 10,
            Language.Hebrew_Israel => 10,
            Language.Indonesian_Indonesia => 10,
            Language.Malayalam_India => 10,
            Language.Zulu => 10,
            Language.Afrikaans_South_Africa => 10,
            Language.Afrikaans_Namibia => 10,
            Language.Albanian => 10,
            Language.Arabic => 1,
            Language.Arabic_Arab_World => 1,
            Language.Arabic_United_Arab_Emirates => 1,
            Language.Arabic_Bahrain => 1,
            Language.Arabic_Djibouti => 1,
            Language.Arabic_Algeria => 1,
            Language.Arabic_Egypt => 1,
            Language.Arabic_Iraq => 1,
            Language.Arabic_Jordan => 1,
            Language.Arabic_Kuwait => 1,
            Language.Arabic_Lebanon => 1,
            Language.Arabic_Libya => 1,
            Language.Arabic_Morocco => 1,
            Language.Arabic_Mauritania => 1,
            Language.Arabic_Oman => 1,
            Language.Arabic_Palestine => 1,
            Language.Arabic_Qatar => 1,
            Language.Arabic_Saudi_Arabia => 1,
            Language.Arabic_Syria => 1,
            Language.Arabic_Tunisia => 1,
            Language.Arabic_Yemen => 1,
            Language.Armenian => 1,
            Language.Armenian_Armenia => 1,
            Language.Autuguese_Northern => 1,
            Language.Azerbaijani => 1,
            Language.Basque_Spain => 1,
            Language.Belarusian => 1,
            Language.Belarusian_Belarus => 1,
            Language.Bosnian_Bosnia_and_Herzegovina => 1,
            Language.Burmese_Myanmar => 1,
            Language.Catalan => 1,
            Language.Catalan_Spain => 1,
            Language.Cebuano_Philippines => 1,
            Language.Chinese_Hong_Kong => 1,
            Language.Chinese_Macao => 1,
            Language.Chinese_Singapore => 1,
            Language.Dagbani_Ghana => 1,
            Language.Danish_Denmark => 1,
            Language.Dutch_Belgium => 1,
            Language.Dutch_Netherlands => 1,
            Language.Dutch_South_Africa => 1,
            Language.Dutch_Suriname => 1,
            Language.English_Australia => 1,
            Language.English_Canada => 1,
            Language.English_United_Kingdom => 1,
            Language.English_Ghana => 1,
            Language.English_Hong_Kong_SAR_China => 1,
            Language.English_India => 1,
            Language.English_Ireland => 1,
            Language.English_Jamaica => 1,
            Language.English_Kenya => 1,
            Language.English_Malaysia => 1,
            Language.English_Nigeria => 1,
            Language.English_New_Zealand => 1,
            Language.English_Philippines => 1,
            Language.English_Sint_Maarten => 1,
            Language.English_Singapore => 1,
            Language.English_South_Africa => 1,
            Language.English_Tanzania => 1,
            Language.English_Trinidad_and_Tobago => 1,
            Language.English_United_States => 1,
            Language.English_Zimbabwe => 1,
            Language.English_Zambia => 1,
            Language.English_South_Sudan => 1,
            Language.English_East_Africa => 1,
            Language.Finnish_Finland => 1,
            Language.French_Belgium => 1,
            Language.French_Benin => 1,
            Language.French_Burkina_Faso => 1,
            Language.French_Cameroon => 1,
            Language.French_Canada => 1,
            Language.French_Côte_Ivoire => 1,
            Language.French_France => 1,
            Language.French_Guinea => 1,
            Language.French_Luxembourg => 1,
            Language.French_Mali => 1,
            Language.French_Morocco => 1,
            Language.French_Switzerland => 1,
            Language.French_Tunisia => 1,
            Language.Galician_Spain => 1,
            Language.Georgian => 1,
            Language.Georgian_Georgia => 1,
            Language.German_Austria => 1,
            Language.German_Germany => 1,
            Language.German_Switzerland => 1,
            Language.Greek_Greece => 1,
            Language.Gujarati_India => 1,
            Language.Hausa_Nigeria => 1,
            Language.Hindi_India => 1,
            Language.Hungarian_Hungary => 1,
            Language.Icelandic_Iceland => 1,
            Language.Igbo_Nigeria => 1,
            Language.Italian_Italy => 1,
            Language.Italian_Switzerland => 1,
            Language.Japanese_Japan => 1,
            Language.Javanese_Indonesia => 1,
            Language.Kannada_India => 1,
            Language.Kazakh_Kazakhstan => 1,
            Language.Khmer_Cambodia => 1,
            Language.Kinyarwanda_Rwanda => 1,
            Language.Kikuyu_Kenya => 1,
            Language.Korean_North_Korea => 1,
            Language.Korean_South_Korea => 1,
            Language.Kyrgyz_Kyrgyzstan => 1,
            Language.Lao_Laos => 1,
            Language.Latvian_Latvia => 1,
            Language.Lithuanian_Lithuania => 1,
            Language.Luganda_Uganda => 1,
            Language.Luo_Kenya => 1,
            Language.Malay_Malaysia => 1,
            Language.Mandarin_Taiwan => 1,
            Language.Maltese_Malta => 1,
            Language.Marathi_India => 1,
            Language.Mongolian_Mongolia => 1,
            Language.Nepali_India => 1,
            Language.Norwegian_Bokmål => 1,
            Language.Pashto => 1,
            Language.Persian_Iran => 1,
            Language.Polish_Poland => 1,
            Language.Portuguese_Guinea_Bissau => 1,
            Language.Portuguese_Angola => 1,
            Language.Portuguese_Cape_Verde => 1,
            Language.Portuguese_Mozambique => 1,
            Language.Portuguese_Sao_Tome_Principe => 1,
            Language.Portuguese_Timor_Leste => 1,
            Language.Punjabi_India => 1,
            Language.Romanian_Moldova => 1,
            Language.Romanian_Romania => 1,
            Language.Russian_Russia => 1,
            Language.Serbian_Bosnia_and_Herzegovina => 1,
            Language.Serbian_Cyrillic_Bosnia_and_Herzegovina => 1,
            Language.Serbian_Latin_Bosnia_and_Herzegovina => 1,
            Language.Serbian_Cyrillic_Montenegro => 1,
            Language.Serbian_Latin_Montenegro => 1,
            Language.Serbian_Cyrillic_Serbia => 1,
            Language.Serbian_Latin_Serbia => 1,
            Language.Sesotho => 1,
            Language.Sesotho_Lesotho => 1,
            Language.Shona_Zimbabwe => 1,
            Language.Sindhi_Pakistan => 1,
            Language.Sinhala_Sri_Lanka => 1,
            Language.Slovak_Slovakia => 1,
            Language.Slovenian_Slovenia => 1,
            Language.Somali_Somalia => 1,
            Language.Spanish_Andorra => 1,
            Language.Spanish_Argentina => 1,
            Language.Spanish_Bolivia => 1,
            Language.Spanish_Chile => 1,
            Language.Spanish_Colombia => 1,
            Language.Spanish_Costa_Rica => 1,
            Language.Spanish_Cuba => 1,
            Language.Spanish_Dominican_Republic => 1,
            Language.Spanish_Ecuador => 1,
            Language.Spanish_Equatorial_Guinea => 1,
            Language.Spanish_Guatemala => 1,
            Language.Spanish_Honduras => 1,
            Language.Spanish_Mexico => 1,
            Language.Spanish_Nicaragua => 1,
            Language.Spanish_Panama => 1,
            Language.Spanish_Peru => 1,
            Language.Spanish_Puerto_Rico => 1,
            Language.Spanish_Paraguay => 1,
            Language.Spanish_United_States => 1,
            Language.Spanish_Uruguay => 1,
            Language.Spanish_Venezuela => 1,
            Language.Swahili_Kenya => 1,
            Language.Swahili_Tanzania => 1,
            Language.Swahili_Uganda => 1,
            Language.Swati_Eswatini => 1,
            Language.Swedish_Sweden => 1,
            Language.Northern_Sotho_South_Africa => 1,
            Language.Tamil_India => 1,
            Language.Tamil_Malaysia => 1,
            Language.Tamil_Singapore => 1,
            Language.Tamil_Sri_Lanka => 1,
            Language.Telugu_India => 1,
            Language.Thai_Thailand => 1,
            Language.Tsonga => 1,
            Language.Turkish_Turkey => 1,
            Language.Ukrainian_Ukraine => 1,
            Language.Urdu_India => 1,
            Language.Urdu_Pakistan => 1,
            Language.Uzbek_Uzbekistan => 1,
            Language.Venda_South_Africa => 1,
            Language.Vietnamese_Vietnam => 1,
            Language.Welsh_United_Kingdom => 1,
            Language.Wolof_Senegal => 1,
            Language.Xhosa_South_Africa => 1,
            Language.Yoruba_Nigeria => 1,
            _ => -1,
        };
        #endregion

    }
}
