/*
 * Builds the desktop email composer, which holds the sender account, To/CC/BCC pickers, subject,
 * attachment chips, a rich-text editor, and the send and AI-drafting controls. The constructor, or
 * FromState after parsing a flat parameter bag, wires the editor, subject, To picker and
 * attachment additions to DebounceSaveDraft. After a delay, DebounceSaveDraft calls
 * SaveEmailDraftEmailAsync, which waits for any save in flight and keeps the server-issued draft
 * UID in _draftEmailUID. SendEmailAsync first forces a save and then sends by that UID, so sending
 * always goes through a saved draft. Replies and forwards load the source email in the background,
 * quote it into the editor and keep its body for ReplyWithAIAsync, which streams an AI-written
 * body over the websocket into the editor. The view runs either inside a modal (ShowAsModal sets
 * _modal) or in its own window, and closing and sending branch on which.
 */
using H5;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Tesserae;
using Mosaik.Views;
using Mosaik.Schema;
using Mosaik.FrontEnd.Components;
using static H5.Core.dom;
using static TNT.T;
using Mosaik.Components;
using Mosaik.Helpers;
using Newtonsoft.Json;
using UID;

namespace Mosaik.FrontEnd.Desktop
{
    using API = Mosaik.API; // namespace Mosaik.FrontEnd.API would hide Mosaik.API here
    /// <summary>
    /// Holds the state of one email being composed; _draftEmailUID starts as the given draft or
    /// null, and after each successful save holds the UID the server returned.
    /// </summary>
    public class EmailComposerView : IComponent
    {
        private readonly SquireEditor _editor;
        private readonly Button _ccButton;
        private readonly Button _sendButton;
        private readonly Button _sendLaterButton;
        private readonly Button _remindMe;

        /// <summary>
        /// Bottom-bar row with the 'Draft with AI' header and one emoji button per reply style. It
        /// stays collapsed until a source email is loaded and chat AI is enabled. Its children are
        /// swapped for a progress bar while an AI draft streams in.
        /// </summary>
        private readonly Stack _replyWithAI;

        // Draft Saving
        private readonly SaveDraftButton _savingDraft;
        /// <summary>
        /// True while SaveEmailDraftEmailAsyncInternal runs; a debounce timer that fires during a
        /// save re-arms itself instead of starting a second save.
        /// </summary>
        private bool _currentlySavingDraft = false;
        /// <summary>
        /// Set to true at the start of each save and cleared only once the server has returned a
        /// UID, so SendEmailAsync can refuse to send when the latest save threw.
        /// </summary>
        private bool _lastDraftSaveFailed = false;
        /// <summary>
        /// Handle of the pending window.setTimeout for the next draft save; 0 means no timer has
        /// been armed yet.
        /// </summary>
        private double _saveDraftDebounce = 0;

        /// <summary>
        /// Calendar event this email answers, if any; its name seeds the subject and its UID goes
        /// out with every draft save.
        /// </summary>
        private readonly CalendarEventImported _sourceCalendarEvent;
        /// <summary>
        /// Column with the header fields and the editor; in standalone-window mode SendEmailAsync
        /// puts the sending CSS classes on it, because there is no modal to carry them.
        /// </summary>
        private readonly Stack _emailContainer;
        /// <summary>
        /// Mail connector task that owns the draft; it is writable because PreloadDraftEmail
        /// replaces it with the task stored on the loaded draft.
        /// </summary>
        private UID128 _taskUID;

        /// <summary>
        /// Renders a local file as a small icon plus name, matching how app nodes look in the
        /// attachment row; the icon colour is derived from the file path, with black as the
        /// fallback.
        /// </summary>
        public static Stack TinyNodeLabel(LocalFile localFile)
        {
            var name = localFile.DisplayName;
            var icon = FileExtensions.GetFileIcon(localFile.FilesType);
            var color = FileExtensions.GetFileIconColor(localFile.FullPath, "#000000");
            var el = UI.HStack().Children(
                UI.Icon(icon, color),
                UI.TextBlock(name)
                    .Class("tiny-node-label").PL(8)
                );
            return el;
        }

        /// <summary>
        /// Rebuilds a composer from a string parameter bag. 'taskUID' and 'action' are read without
        /// a presence check. List values are pipe-separated UIDs, and RemoveEmptyEntries drops
        /// blanks, so 'a||b' yields two UIDs. Absent lists stay null and absent single UIDs become
        /// UID128.Empty. The 'chataitriger' key, spelled as here, is the one GetChatAICommands
        /// appends. No calendar event can be passed this way.
        /// </summary>
        public static EmailComposerView FromState(Parameters state, bool ownWindow)
        {
            var taskUID = new UID128(state["taskUID"]);
            var to = state.TryGetValue("to", out var value) ? value.Split(new[] { '|' }, StringSplitOptions.RemoveEmptyEntries).Select(u => new UID128(u)).ToArray() : null;
            var cc = state.TryGetValue("cc", out var value2) ? value2.Split(new[] { '|' }, StringSplitOptions.RemoveEmptyEntries).Select(u => new UID128(u)).ToArray() : null;
            var draftEmailUID = state.TryGetValue("draftUID", out var value3) ? new UID128(value3) : UID128.Empty;
            var attachments = state.TryGetValue("attachments", out var value4) ? value4.Split(new[] { '|' }, StringSplitOptions.RemoveEmptyEntries).Select(a => new UID128(a)).ToArray() : null;
            var sourceEmail = state.TryGetValue("sourceEmail", out var value5) ? new UID128(value5) : UID128.Empty;
            // The action text must name an EmailAction member; Enum.Parse throws on anything else.
            var action = (EmailAction)Enum.Parse(typeof(EmailAction), state["action"]);
            var chatAITrigger = state.TryGetValue("chataitriger", out var value6) ? value6 : null;
            
            return new EmailComposerView(taskUID, to, cc, sourceEmail, draftEmailUID, attachments, null, action, ownWindow, chatAITrigger);
        }

        /// <summary>
        /// Email being replied to or forwarded; it is checked with UID128.IsNull before anything is
        /// loaded for it.
        /// </summary>
        private readonly UID128 _sourceEmailUID;
        private readonly EmailAction _action;

        private readonly ContactPicker _toBox;
        private readonly ContactPicker _ccBox;
        private readonly ContactPicker _bccBox;
        private readonly TextBox _subjectBox;
        /// <summary>
        /// Collapsed by default; only ShowAsModal shows it and wires it to hide the modal.
        /// </summary>
        private Button _closeButton;

        private readonly IComponent _container;
        private readonly IComponent _toLabel;
        private readonly IComponent _ccLabel;
        private readonly Label _bccLabel;
        /// <summary>
        /// Set only by ShowAsModal; SendEmailAsync, SetActiveDraft and DeleteDraft use it to tell
        /// modal mode from standalone-window mode.
        /// </summary>
        private Modal _modal;
        /// <summary>
        /// Hotkey scope that is deleted when the composer modal hides.
        /// </summary>
        private string _hotKeysScope = "sendemailview";

        /// <summary>
        /// Quoted source email as full HTML (style block, separator, header block and body), handed
        /// to the editor's previous-email area.
        /// </summary>
        private string _sourceEmail;
        /// <summary>
        /// Sanitized body of the source email only; ReplyWithAIAsync reduces it to plain text for
        /// the AI request.
        /// </summary>
        private string _sourceEmailText;
        /// <summary>
        /// Sanitized subject of the source email, passed to the AI request.
        /// </summary>
        private string _sourceEmailSubject;

        /// <summary>
        /// Null, or the given draft, until the first successful save. Each save sends it as
        /// DraftMessageUID and stores the UID that comes back, so later saves and the final send
        /// all target the same draft.
        /// </summary>
        private UID128 _draftEmailUID = null;
        /// <summary>
        /// Chat session of the AI draft currently streaming. Incoming chunks are matched against
        /// its UID, and the chat is cancelled if the view is removed mid-stream.
        /// </summary>
        private ChatMetadata _activeChat;
        /// <summary>
        /// Chunk handler for the current AI draft; the websocket subscription calls it only for
        /// messages whose chat UID matches _activeChat.
        /// </summary>
        private Action<int, string> _onMessageCompletionReceived;

        /// <summary>
        /// Shared showdown Markdown converter created by LoadLibraries; ConvertMarkdown needs it to
        /// be set first.
        /// </summary>
        private static object _showdown;
        /// <summary>
        /// True while the custom-prompt modal is open, so the composer modal's key handler leaves
        /// Escape and Enter to that child.
        /// </summary>
        private bool _hasOpenChildModal = false;

        /// <summary>
        /// Observable attachment list; every change assigns a new array, which re-renders the chip
        /// row through _attachmentsRendered.
        /// </summary>
        private readonly SettableObservable<EmailAttachemnt[]> _attachements = new SettableObservable<EmailAttachemnt[]>(new EmailAttachemnt[0]);
        private readonly IDefer _attachmentsRendered;

        /// <summary>
        /// One attachment is either an app node (Node set) or a file from the local disk (LocalFile
        /// set); the code checks Node first and falls back to LocalFile.
        /// </summary>
        private class EmailAttachemnt
        {
            public Node Node { get; set; }
            public LocalFile LocalFile { get; set; }
        }

        /// <summary>
        /// Overload for callers that are not in their own window and have no AI reply to
        /// auto-start.
        /// </summary>
        public EmailComposerView(UID128 taskUID, UID128[] toUIDs, UID128[] ccUIDs, UID128 sourceEmail, UID128 draftEmailUID, UID128[] attachments, CalendarEventImported calendarEvent, EmailAction action)
            : this(taskUID, toUIDs, ccUIDs, sourceEmail, draftEmailUID, attachments, calendarEvent, action, false, null)
        {
        }

        /// <summary>
        /// Builds the controls, places them in _container and wires the events. Loading of a draft
        /// or source email runs in the background, so fields can still change after the view is
        /// shown.
        /// </summary>
        public EmailComposerView(UID128 taskUID, UID128[] toUIDs, UID128[] ccUIDs, UID128 sourceEmail, UID128 draftEmailUID, UID128[] attachments, CalendarEventImported calendarEvent, EmailAction action, bool ownWindow, string chataitrigger)
        {
            _taskUID = taskUID;
            _sourceEmailUID = sourceEmail;
            _sourceCalendarEvent = calendarEvent;
            _action = action;

            // Tab indexes 0 to 4 run To, CC, BCC, subject, editor; the buttons use SkipTab so Tab
            // moves only between the fields.
            _toBox = new ContactPicker().TabIndex(0).Focus();
            _ccBox = new ContactPicker().MB(8).TabIndex(1);
            _bccBox = new ContactPicker().MB(8).TabIndex(2);
            _subjectBox = UI.Class(UI.TextBox("").SemiBold(), "email-subject").H(36).UnlockHeight().MR(2).TabIndex(3);
            _closeButton = UI.Button("")
                .SetIcon(UIcons.XmarkSmall)
                .Collapse();

            // GetAIButtons is an iterator, so its buttons are created here. The row is hidden
            // until PreloadSourceEmail or PreloadDraftEmail shows it.
            _replyWithAI = UI.HStack().AlignItemsCenter().NoWrap().Children(GetAIButtons())
                .Collapse();

            _toBox.SetInitialSelected(toUIDs);
            _ccBox.SetInitialSelected(ccUIDs);

            // A calendar-event reply starts with 'RE: ' plus the event name; a later
            // PreloadSourceEmail or PreloadDraftEmail can overwrite this subject.
            if (calendarEvent != null)
            {
                _subjectBox.Text = t("RE: ") + calendarEvent.Name;
            }

            _editor = new SquireEditor(false).TabIndex(4);

            _ccLabel = UI
                .Label(t("CC"))
                .WS()
                .Inline()
                .SetMinLabelWidth(90.px())
                .SetContent(_ccBox)
                .Collapse();

            _bccLabel = UI
                .Label(t("BCC"))
                .WS() 
                .Inline()
                .SetMinLabelWidth(90.px())
                .SetContent(_bccBox)
                .Collapse();

            // The CC row stays collapsed unless initial CC recipients were given; BCC opens only
            // through the CC button.
            if (ccUIDs != null && ccUIDs.Any())
                _ccLabel.Show();

            // Save draft
            _savingDraft = new SaveDraftButton();

            // Reveals CC and BCC together and then hides itself; nothing collapses the two rows
            // again.
            _ccButton = UI.Button("").Tooltip(t("Show CC"))
                .SetIcon(UIcons.ArrowsSmall)
                .SkipTab();
            _ccButton.OnClick(() =>
            {
                _ccLabel.Show();
                _bccLabel.Show();
                _ccButton.Collapse();
            });

            Tutorial.RegisterTip(UserTips.EmailComposerViewCCBCC, _ccButton, TutorialItem.Tooltip(TNT.T.t("CC & BCC Fields"), t("Click here to reveal the CC and BCC fields.")),
                acknowledgable: false);

            // OnClickSpinWhile shows a spinner until SendEmailAsync completes; the keyboard
            // shortcuts click this button, so they run the same path.
            _sendButton = UI.Button("").SetText(t("Send")).SetIcon(UIcons.PaperPlaneTopSheet).Primary().SkipTab().OnClickSpinWhile(() => SendEmailAsync());

            // Assigned through UI.Var below, and then used as the owner of the FileSelected
            // websocket subscription.
            Button attn_comp_attachment = null;

            var addAttachments = UI.HStack().Children(
                UI.Button("").LessPadding().Tooltip(t("Attach a file from the app")).SetIcon(UIcons.Database).OnClick(() =>
                {
                    // App node picker; each chosen node is appended and a normal-speed draft save
                    // is scheduled.
                    FileAttachmentSelector.Show(node =>
                    {
                        _attachements.Value = _attachements.Value.Append(new EmailAttachemnt() { Node = node }).ToArray();
                        DebounceSaveDraft(_editor);
                    });
                })
                .SkipTab(),
                
                UI.Var(UI.Button("").LessPadding().Tooltip(t("Attach a file from my computer"))
                    .SetIcon(UIcons.Paperclip)
                    .PL(UnitSize.Auto()), out attn_comp_attachment)
                    .OnClick(() =>
                        {
                            // Opens the native file dialog without awaiting it; the chosen files
                            // arrive later as a FileSelected websocket message, handled below.
                            API.Desktop.OpenFileSelector(FileSelectorType.PickFile).FireAndForget();

                            // The payload is one JSON LocalFile per file, joined by the
                            // unit-separator character U+001F; each file is deserialized and
                            // appended to the list.
                            API.Websocket.Subscribe(attn_comp_attachment, SocketMsgType.FileSelected, files =>
                            {
                                var files_ = files.Split('\u001F');
                                var attachments_ = files_.Select(f => JsonConvert.DeserializeObject<LocalFile>(f)).ToArray();

                                _attachements.Value = _attachements.Value.Concat(attachments_.Select(f => new EmailAttachemnt() { LocalFile = f })).ToArray();

                                DebounceSaveDraft(_editor);
                            });
                        }
                )
            );

            Tutorial.RegisterTip(UserTips.EmailComposerViewAttachments, addAttachments, TutorialItem.Tooltip(TNT.T.t("File Attachments"), t("Click here to add attachments from within the app or your device.")),
                acknowledgable: false);

            // Initial attachment UIDs are resolved in the background by a query from those UIDs
            // along _HasAttachment edges; the result replaces the list rather than appending to
            // it.
            if(attachments != null && attachments.Any())
                Task.Run(async () => 
                { 
                    var attachments_ = await API.Query.StartAt(attachments).Out(null, "_HasAttachment").TakeAll().GetAsync(); 
                    
                    _attachements.Value = attachments_.Nodes.Select(n => new EmailAttachemnt() { Node = n }).ToArray();
                } ).FireAndForget();

            // Re-renders the chips whenever _attachements changes. Clicking a chip's label
            // previews a node or shows a local file in its folder, and its X action removes the
            // chip.
            _attachmentsRendered = UI.DeferSync(_attachements, currentAttachments =>
                UI.HStack().Children(
                currentAttachments.Select(attachment => UI.ActionButton(
                    attachment.Node is not null 
                        ? Labels.TinyNodeLabel(attachment.Node, NodeRenderer.GetStyle(attachment.Node.Type))
                        : EmailComposerView.TinyNodeLabel(attachment.LocalFile),
                    Icon.Transform(UIcons.XmarkSmall), "var(--tss-danger-background-color)")
                .ModifyActionButton(b => b.Tooltip(t("Remove Attachment")))
                .OnClickDisplay((_, _) =>
                {
                    if (attachment.Node is not null)
                        NodePreview.For(attachment.Node.UID);
                    else
                        ElectronBridge.ShowItemInFolder(attachment.LocalFile.FullPath);
                })
                .OnClickAction((_, _) =>
                {
                    // Keeps every entry except the clicked one. A node entry is dropped when its
                    // UID equals the clicked node's UID, and a local entry is dropped when its
                    // LocalFile equals the clicked one under !=. A node entry compared with a
                    // local entry passes both checks and is kept.
                    _attachements.Value = _attachements.Value.Filter(at =>
                        (at.Node is null || attachment.Node is null || !at.Node.UID.Equals(attachment.Node.UID))
                        && (at.LocalFile is null || attachment.LocalFile is null || at.LocalFile != attachment.LocalFile));
                })), 
                addAttachments)
                ).W(100).Grow(1).
                PaddingLeft(30.px()).ScrollX();

            var subjectLabel = UI
                .Label(t("Subject"))
                .WS()
                .Inline()
                .SetMinLabelWidth(90.px())
                .SetContent(_subjectBox);

            var attachmentLabel = UI
                .Label(t("Attachments"))
                .WS()
                .Inline()
                .SetMinLabelWidth(90.px())
                .SetContent(UI.HStack().Children(_attachmentsRendered, addAttachments));

            // Render email account
            var allMailAccount = Views.SpacesView.Spaces.Where(s =>
            {
                // Keeps only spaces backed by an Apple Mail, GSuite, Outlook, Microsoft Graph or
                // Exchange Office 365 connector task; any other type, or a type name that cannot
                // be resolved, is excluded.
                if (s.Value is UserDataConnectorTask t)
                {
                    var taskType = UserDataConnectorTask.MaybeGetTaskType(t.TaskTypeName);
                    if (taskType != null)
                        switch (taskType.Value)
                        {
                            case ScheduledTaskType.AppleMail:
                            case ScheduledTaskType.GSuite:
                            case ScheduledTaskType.Outlook:
                            case ScheduledTaskType.MicrosoftGraph:
                            case ScheduledTaskType.ExchangeOffice365:
                                return true;
                        }
                }
                return false;
            }).Select(s => s.Value as UserDataConnectorTask).ToArray();

            // Filled by TryGetTaskType through ref, and read only when that call succeeds.
            ScheduledTaskType type = default;

            // Shows the account matching _taskUID with its source icon and name. If no account
            // matches, the type name is unknown or no source image exists, the From row shows
            // nothing.
            IComponent renderedAccount = allMailAccount.Filter(t => t.TaskUID.Equals(_taskUID))
                .TryGetFirst(out var account)
                && UserDataConnectorTask.TryGetTaskType(account.TaskTypeName, ref type)
                && Sources.TryInitFromTaskType(type, out var _, out var image)
                ? UI.HStack().AlignItemsCenter()
                    .Children(
                        UI.Image(image, null).H(18).W(18).Contain(),
                        UI.TextBlock(account.DisplayName).SmallPlus().PL(8)
                    )
                : UI.Empty();

            var fromBox = UI
                .Label(t("From"))
                .WS()
                .Inline()
                .SetMinLabelWidth(90.px())
                .SetContent(UI
                        .HStack()
                        .WS()
                        .AlignItemsCenter()
                        .MT(8)
                        .Children(
                            renderedAccount.Grow(1).W(10),
                            _ccButton,
                            _closeButton
                        )
                );

            var toBox = UI
                .Label(t("To"))
                .WS()
                .Inline()
                .SetMinLabelWidth(90.px())
                .SetContent(UI
                        .HStack()
                        .WS()
                        .AlignItemsCenter()
                        .MB(8)
                        .Children(_toBox.W(10).Grow(1))
                );

            _emailContainer = UI.VStack()
                .WS()
                .H(10)
                .Grow(1)
                .Children(
                    fromBox,
                    toBox,
                    _ccLabel,
                    _bccLabel,
                    subjectLabel,
                    attachmentLabel,
                    _editor.WS().H(10).Grow(1).ML(3).MB(12).MT(8).MR(5)
                );

            var fileEntryRenderer = NodeRenderer.GetFor("_FileEntry") as INodeCustomStyle;

            // A non-null draftEmailUID object selects the draft path, and the draft is fetched
            // only when UID128.IsNull says it holds a value; otherwise the initial recipients are
            // applied and any given source email is loaded.
            if (draftEmailUID != null)
            {
                _draftEmailUID = draftEmailUID;
                _action = action;

                if (!UID128.IsNull(_draftEmailUID))
                {
                    PreloadDraftEmail(_draftEmailUID).FireAndForget();
                }
            }
            else
            {
                _action = action;
                _toBox.SetInitialSelected(toUIDs);
                _ccBox.SetInitialSelected(ccUIDs);

                if (!UID128.IsNull(_sourceEmailUID))
                {
                    PreloadSourceEmail(_sourceEmailUID, _action).FireAndForget();
                }
            }

            _container = UI.VStack()
                .S()
                .Children(
                     _emailContainer,
                     UI.HStack()
                        .WS()
                        .AlignItemsCenter()
                        .Children(
                            _sendButton,

                            Mosaik.UI.Keys(ElectronBridge.OS == OS.MacOS ? Mosaik.FrontEnd.Components.Keys.Code.Meta : Mosaik.FrontEnd.Components.Keys.Code.Ctrl, Mosaik.FrontEnd.Components.Keys.Code.Enter)
                                .Class("rendered-search-result-key")
                                .PL(8),

                            UI.TextBlock("to send").Tiny().Secondary(),
                            UI.Raw().Grow(1),
                            _replyWithAI,
                            UI.Raw().Grow(1),

                            _savingDraft
                        )
                );

            _container.PB(12);

            if (!UID128.IsNull(_sourceEmailUID))
            {
                PreloadSourceEmail(_sourceEmailUID, _action).FireAndForget();
            }

            // Only a composer in its own Electron window compacts the title bar.
            if (ElectronBridge.IsRunningOnElectron() && ownWindow)
            {
                ElectronBridge.CompactTitlebar();
            }

            // Handlers that need the rendered DOM are attached on mount.
            _container.WhenMounted(() =>
            {
                // Cmd+Enter on macOS (without Shift, Alt or Ctrl), or Ctrl+Enter elsewhere
                // (without Shift or Alt), sends by clicking the send button, so the spinner and
                // the recipient check of a normal click apply.
                _editor.OnKeyDown += ke =>
                {
                    switch (ke.key)
                    {
                        case "Enter":
                            if (ElectronBridge.OS == OS.MacOS)
                            {
                                if (ke.metaKey && !ke.shiftKey && !ke.altKey && !ke.ctrlKey)
                                {
                                    _sendButton.Render().click();
                                }
                            }
                            else
                            {
                                if (ke.ctrlKey && !ke.shiftKey && !ke.altKey)
                                {
                                    _sendButton.Render().click();
                                }
                            }
                            break;
                    }
                };

                // Replies put the cursor in the body; compose and forward put it in the To box.
                if (_action == EmailAction.Reply || _action == EmailAction.ReplyAll)
                {
                    _editor.Focus();
                }
                else
                {
                    _toBox.Focus();
                }

                // Skip asking for ideas
                if (Mosaik.App.InterfaceSettings.HasChatAI && !string.IsNullOrWhiteSpace(chataitrigger))
                {
                    // An id that came in through the chataitriger parameter auto-starts that reply
                    // style after 1000 ms; an id that is not in the list is ignored.
                    var toTrigger = GetChatAIReplies().FirstOrDefault(r => r.Id == chataitrigger);

                    if (toTrigger != null)
                        H5.Core.dom.window.setTimeout((_) => ReplyWithAIAsync(toTrigger).FireAndForget(), 1000);
                }

                // Stops the server-side chat if the view is removed while an AI draft is still
                // streaming.
                _container.WhenRemoved(() =>
                {
                    if (_activeChat is not null)
                        API.ChatAI.CancelChat(_activeChat.UID).FireAndForget();
                });
            });

            // Edits to the body, the subject and the To recipients each restart the save timer; CC
            // and BCC edits do not schedule a save themselves.
            _editor.Changed += (e) => DebounceSaveDraft(e);
            _subjectBox.OnChange((tb, e) => DebounceSaveDraft(_editor));

            _toBox.Changed += (contacts) => DebounceSaveDraft(_editor);

            // Clicking the draft indicator requests a fast save, 500 ms out.
            _savingDraft.OnClick(s => DebounceSaveDraft(_editor, true));

            if (_ccBox.GetEmails().Any())
                _ccLabel.Show();
        }

        /// <summary>
        /// Keeps a single save timer, so a burst of edits ends in one save. The delay is 5000 ms
        /// normally, 30000 ms while any attachment is listed, and 500 ms in either case when fast
        /// is set; typing with two attachments therefore saves 30 s after the last key. If a save
        /// is still running when the timer fires, the timer re-arms with the same delay. The first
        /// timer that fires after construction only sets _skippedFirstDraftSave and saves nothing.
        /// </summary>
        private void DebounceSaveDraft(SquireEditor editor, bool fast = false)
        {
            // Cancels the earlier pending save so that only the latest request schedules one.
            if (_saveDraftDebounce != 0)
                window.clearTimeout(_saveDraftDebounce);

            var fastDelay = fast ? 500 : 5000;
            var attachmentDelay = fast ? 500 : 30000;

            _saveDraftDebounce = window.setTimeout(_ =>
            {
                if (_currentlySavingDraft)
                {
                    DebounceSaveDraft(editor, fast);
                    return;
                }

                if (_skippedFirstDraftSave)
                    SaveEmailDraftEmailAsync().FireAndForget();
                else
                    _skippedFirstDraftSave = true;
            }, _attachements.Value.Any() ? attachmentDelay : fastDelay);
        }

        /// <summary>
        /// Deletes a draft of this task on the server. If the deleted draft is the one open here,
        /// the modal is hidden and a fresh compose for the same task opens. Failures only show a
        /// toast.
        /// </summary>
        private async Task DeleteDraft(Node node)
        {
            try
            {
                await API.Desktop.DeleteDraft(node.UID, _taskUID);

                if(node.UID.Equals(_draftEmailUID))
                {
                    _modal.NoAnimation().Hide();
                    API.Desktop.OpenNewEmailTo(null, _taskUID).FireAndForget();
                }
            }
            catch (Exception e)
            {
                UI.Toast().Error(TNT.T.t($"Failed to delete draft : {e.Message}"));
            }
        }

        /// <summary>
        /// Switches to another draft by closing this composer first (hiding the modal, or closing
        /// the email window) and then opening the chosen draft by UID.
        /// </summary>
        private async Task SetActiveDraft(Node node)
        {
            if (_modal is not null)
                _modal.NoAnimation().Hide();
            else
                await API.Desktop.CloseEmailWindow();

            await API.Desktop.OpenEmailDraft(node.UID);
        }

        /// <summary>
        /// Builds one draft entry: an email icon, with the source's image overlaid at its corner
        /// when the source has one, then the label and a humanized timestamp. Clicking the body
        /// calls onClick and the trash action calls onDeleteClick. The current draft passes the
        /// danger colour to the action button instead of the secondary one and is also styled
        /// Primary.
        /// </summary>
        private static Tesserae.ActionButton RenderEmailDraftAsButton(Node node, INodeCustomStyle nodeRenderer, bool isCurrentlySelected, Action onClick, Func<Task> onDeleteClick)
        {
            IComponent icon = UI.Class(UI.Image("./assets/img/icons/email.svg"), "search-box-suggestion-image")
                .W(24).H(24).Contain();

            if (node.TryGetSource(out var source))
            {
                var sourceRender = Sources.GetSourceDisplay(source, true, false);
                if (!string.IsNullOrEmpty(sourceRender.Image))
                {
                    icon = UI.Raw(
                        UI.Div(
                            UI._("search-box-suggestion-image-with-source", styles: s =>
                            {
                                s.position = "relative";
                            }),
                            icon.Render(),
                            UI.Image(UI._("result-source-image", src: sourceRender.Image, styles: s =>
                            {
                                s.right = "-4px";
                            }))
                        )
                    );
                }
            }

            var name = nodeRenderer.GetLabel(node);

            var nameColor = isCurrentlySelected ? "var(--tss-danger-foreground-color)" : "var(--tss-secondary-foreground-color)";

            var label = UI.HStack().AlignItemsCenter();
            label.Add(icon);
            label.Add(UI.VStack().PL(8).Children(
                UI.TextBlock(name).MaxWidth(200.px()).MinWidth(70.px()).NoWrap().Ellipsis().SemiBold().TextLeft(),
                UI.TextBlock(node.Timestamp.Humanize()).Tiny().PT(4).TextLeft()
            ));

            label = label.PR(8).Tooltip(t("Open Draft"));

            var action = UI.ActionButton(label, Icon.Transform(UIcons.Trash),
                nameColor)
                .ModifyActionButton(b => b.Tooltip(t("Delete Draft")))
                .OnClickDisplay((b, e) => onClick())
                .OnClickAction((b, e) => onDeleteClick());

            if (isCurrentlySelected) action.Primary();

            return action;
        }

        /// <summary>
        /// Turns Markdown from the AI stream into HTML through showdown, then passes it through
        /// DOMPurify. A trailing 'User:' is cut first, so 'Hi\nUser:' becomes 'Hi\n'. LoadLibraries
        /// must have run, because _showdown is set only there.
        /// </summary>
        public static string ConvertMarkdown(string text)
        {
            if(text.EndsWith("User:"))
            {
                text = text.Substring(0, text.Length - "User:".Length);
            }

            return H5.Script.Write<string>("DOMPurify.sanitize({0}.makeHtml({1}))", _showdown, text);
        }

        /// <summary>
        /// Loads showdown and DOMPurify, then creates a converter with tables, emoji, simple line
        /// breaks and auto-linking. ReplyWithAIAsync calls it before every AI draft, so _showdown
        /// is replaced each time.
        /// </summary>
        public static async Task LoadLibraries()
        {
            await ExternalLibraries.LoadShowdown();
            await ExternalLibraries.LoadPurify();
            _showdown = H5.Script.Write<object>("new showdown.Converter({'tables': true, 'emoji': true, 'simplelinebreaks': true, 'simplifiedAutoLink': true, 'smoothLivePreview': true });");
        }

        /// <summary>
        /// Yields the header and then one 32 by 32 emoji button per reply style; the tutorial tip
        /// is attached to the first button only. The sequence is lazy, so its buttons are built
        /// whenever a caller enumerates it, which happens at construction and again after each AI
        /// draft.
        /// </summary>
        private IEnumerable<IComponent> GetAIButtons()
        {
            yield return DraftWithAIHeader();

            var isFirstButton = true;

            foreach (var reply in GetChatAIReplies())
            {
                var button = UI.Button("")
                    .NoMinSize()
                    .W(32)
                    .H(32)
                    .SetIcon(reply.Emoji)
                    .OnClickSpinWhile(() => ReplyWithAIAsync(reply))
                    .Tooltip(reply.Name);

                if (isFirstButton)
                    Tutorial.RegisterTip(UserTips.DraftWithAISecondButtons, button, TutorialItem.Tooltip(TNT.T.t("Draft with AI"), t("Enhance your email composition with AI assistance. Click here to draft responses efficiently, and let your AI assistant lend a helping hand.")),
                        acknowledgable: false);

                yield return button;

                isFirstButton = false;
            }
        }

        /// <summary>
        /// Label styled as a button so it lines up with the emoji buttons; the CSS class disables
        /// pointer events on it.
        /// </summary>
        private static Button DraftWithAIHeader()
        {
            var headerbtn = UI.Button(TNT.T.t("Draft with AI"))
                .PR(8)
                .SemiBold()
                .NoWrap()
                .NoPadding()
                .TextLeft()
                .NoHover()
                .NoMinSize()
                .NoBackground()
                .H(32)
                .Class("disable-pointer-events");

            return headerbtn;
        }


        /// <summary>
        /// Exposes each reply style as a command for an email node. Running one opens a reply with
        /// '&amp;chataitriger=&lt;id&gt;', which the new composer's FromState and mount handler
        /// pick up to start that style.
        /// </summary>
        internal static IEnumerable<CommandDefinition> GetChatAICommands(Node node)
        {
            var replies = GetChatAIReplies();

            foreach (var reply in replies)
                yield return new CommandDefinition(reply.Name, reply.Id, reply.Emoji, () => Views.FileEntryRendererForEmail.OpenReply(node, $"&chataitriger={reply.Id}").FireAndForget());
        }
        /// <summary>
        /// Fixed list of reply styles. The Style text is sent to the AI as written, and Id must
        /// stay unique because the auto-trigger looks it up with FirstOrDefault. The last entry has
        /// an empty Style, which makes ReplyWithAIAsync ask the user what to say.
        /// </summary>
        private static IEnumerable<ChatAIReply> GetChatAIReplies()
        {
            yield return new ChatAIReply() { Id = "1", Emoji = Emoji.Nerd, Name = TNT.T.t("Positive"), Style = "POSITIVE REPLY AGREEING WITH IT" };
            yield return new ChatAIReply() { Id = "2", Emoji = Emoji.Cry, Name = TNT.T.t("Negative"), Style = "NEGATIVE REPLY DISAGREEING WITH IT" };
            yield return new ChatAIReply() { Id = "3", Emoji = Emoji.PartyBlower, Name = TNT.T.t("Celebrate"), Style = "REPLY CELEBRATING IT" };
            yield return new ChatAIReply() { Id = "4", Emoji = Emoji.Heart, Name = TNT.T.t("Loved"), Style = "REPLY SAYING I LOVED THE NEWS" };
            yield return new ChatAIReply() { Id = "5", Emoji = Emoji.Angry, Name = TNT.T.t("Not happy"), Style = "REPLY SAYING THAT I'M NOT HAPPY AT ALL WITH IT" };
            yield return new ChatAIReply() { Id = "6", Emoji = Emoji.Disappointed, Name = TNT.T.t("Disappointed"), Style = "REPLY SAYING THAT I'M VERY DISAPPOINTED WITH IT. REMEMBER THIS IS JUST A DRAFT AND I'LL REVIEW IT. WRITE THE DRAFT" };
            yield return new ChatAIReply() { Id = "7", Emoji = Emoji.UnsubscribeIcon, Name = TNT.T.t("Unsubscribe"), Style = "REPLY REQUESTING TO UNSUBSCRIBE TO IT" };
            yield return new ChatAIReply() { Id = "8", Emoji = Emoji.Custom, Name = TNT.T.t("Custom"), Style = "" };
        }

        /// <summary>
        /// Ties a reply style's label, lookup id, AI instruction and icon together.
        /// </summary>
        private class ChatAIReply
        {
            public string Name { get; set; }
            public string Id { get; set; }
            public string Style { get; set; }
            public Emoji Emoji { get; set; }
        }

        /// <summary>
        /// Drafts the email body with chat AI and streams it into the editor. With an empty style,
        /// a modal first asks what to say and wraps that text in an instruction; cancelling or
        /// dismissing aborts. It then swaps the AI buttons for a progress bar, opens a new chat and
        /// sends the source body as plain text with the subject, recipient names and style. Chunks
        /// arrive over the websocket until '&lt;DONE&gt;' or '&lt;FAIL&gt;', and then the buttons
        /// and the quoted source email are restored.
        /// </summary>
        private async Task ReplyWithAIAsync(ChatAIReply replyStyle)
        {
            Analytics.Track(Analytics.EventType.InteractAIDraftReply);

            var style = replyStyle.Style;

            if (string.IsNullOrEmpty(style))
            {
                // Mutes the composer modal's key handler while this prompt is open.
                _hasOpenChildModal = true;

                var tcsIdea = new TaskCompletionSource<bool>();
                // OnHide uses TrySetResult because the Draft or Cancel button may already have
                // completed the task before the modal hides.
                var mdIdea = UI.Modal().H(300).W(500).LightDismiss().OnHide(e => tcsIdea.TrySetResult(false))
                    .ShowCloseButton()
                    .SetHeader(UI.TextBlock(t("What do you want the email to say?")).SemiBold().WS().Wrap());

                var textArea = UI.TextArea("").SetPlaceholder(t("Type what you want your email to say"));

                var btnOk = UI.Button(t("Draft")).SetIcon(UIcons.PenNib).Primary().OnClick(() =>
                {
                    // Blank or whitespace-only text leaves the prompt open.
                    if (!string.IsNullOrWhiteSpace(textArea.Text))
                        tcsIdea.SetResult(true);
                });

                var btnCancel = UI.Button(t("Cancel")).OnClick(() =>
                {
                    tcsIdea.SetResult(false);
                });

                mdIdea.OnShow((l) =>
                {
                    textArea.Focus();

                    // Escape closes the prompt, which resolves false through OnHide.
                    // Cmd/Ctrl+Enter clicks Draft, with the same modifier rules as sending.
                    CommandManager.RegisterHandler(mdIdea, ke =>
                    {
                        switch (ke.key)
                        {
                            case "Escape":
                                mdIdea.Hide();
                                return true;
                            case "Enter":
                                if (ElectronBridge.OS == OS.MacOS)
                                {
                                    if (ke.metaKey && !ke.shiftKey && !ke.altKey && !ke.ctrlKey)
                                    {
                                        btnOk.Render().click();
                                        return true;
                                    }
                                }
                                else
                                {
                                    if (ke.ctrlKey && !ke.shiftKey && !ke.altKey)
                                    {
                                        btnOk.Render().click();
                                        return true;
                                    }
                                }
                                break;
                        }

                        return false;
                    }, true);
                });

                mdIdea.Content(UI.VStack().S().Children(
                    textArea.WS().H(10).Grow(1),
                    UI.HStack().AlignItemsCenter().JustifyContent(ItemJustify.Right)
                    .Children(
                        UI.HStack().WS().AlignItemsCenter().Children(btnOk, Mosaik.UI.Keys(ElectronBridge.OS == OS.MacOS ? Mosaik.FrontEnd.Components.Keys.Code.Meta : Mosaik.FrontEnd.Components.Keys.Code.Ctrl, Mosaik.FrontEnd.Components.Keys.Code.Enter).Class("rendered-search-result-key").PL(8), UI.TextBlock("to draft").Tiny().Secondary()),
                        btnCancel
                        )
                ));

                mdIdea.Show();

                var result = await tcsIdea.Task;

                // Cleared before hiding so the composer modal's key handler works again.
                _hasOpenChildModal = false;

                mdIdea.Hide();

                if (!result) return;

                // Typing 'Thanks, see you soon' yields an instruction that frames that text
                // between '-----' lines and ends with 'WRITE THE REPLY'.
                style = "REPLY THAT CONVEYS THIS MESSAGE:\n----- " + textArea.Text + "\n-----\n WRITE THE REPLY";
            }

            var rect = ((Element)_replyWithAI.Render()).getBoundingClientRect();

            var progressBar = UI.ProgressIndicator().Indeterminated();
            progressBar.Render().style.borderRadius = "8px";

            progressBar.W(252).H(8); // So it keeps the correct position

            _replyWithAI.Children(DraftWithAIHeader(), progressBar);

            await LoadLibraries();

            // Messages look like '<chatUID>§<count>§<text>'; splitting into at most 3 parts keeps
            // any § inside the text. Messages for other chats are dropped.
            API.Websocket.Subscribe(_replyWithAI, SocketMsgType.Chat, msg =>
            {
                var splitMsg = msg.Split(new[] { '§' }, 3);
                var chatUID = new UID128(splitMsg[0]);
                var count = int.Parse(splitMsg[1]);
                var str = splitMsg[2];

                if (_activeChat is not null && _activeChat.UID.Equals(chatUID))
                    _onMessageCompletionReceived?.Invoke(count, str);
            });

            // Completed when the stream reports '<DONE>' or '<FAIL>'; the method waits on it
            // before restoring the buttons.
            var tcs = new TaskCompletionSource<bool>();

            // Uses the selected assistant template when one is set, and null otherwise.
            var newDiscussionId = Mosaik.App.InterfaceSettings.SelectedAIAssistantTemplate?.UID;

            _activeChat = await API.ChatAI.NewChat(newDiscussionId);
            var div = UI.DIV();
            // The sanitized source body is parsed into a detached div only to read its
            // textContent, which gives the AI plain text without markup.
            div.innerHTML = await DOMPurify.Sanitize(_sourceEmailText);
            // Chunks are keyed by their count, so the ordered join below places out-of-order
            // arrivals correctly; forceUpdateOnInsert makes each insert notify the observer.
            var streamingMessage = new ObservableDictionary<int, string>(forceUpdateOnInsert: true);

            _onMessageCompletionReceived = (count, msg) =>
            {
                // If a -1 placeholder entry exists, any incoming message first clears the whole
                // map.
                if (streamingMessage.ContainsKey(-1)) streamingMessage.Clear();

                if (msg == "<DONE>")
                {
                    // Both end markers only complete the task; whatever text was shown so far
                    // stays in the editor.
                    tcs.SetResult(true);
                }
                else if(msg == "<FAIL>")
                {
                    tcs.SetResult(true);
                    UI.Toast().Error(t("Sorry, there was an error. Check your internet connection and try again later..."));
                }
                else
                {
                    streamingMessage.Remove(-1);
                    streamingMessage[count] = msg;
                }
            };

            // Each change re-renders the whole body: '...' while the -1 placeholder is present,
            // and otherwise all chunks joined in count order and converted from Markdown. Chunks
            // {0:'Hi\n', 1:'there'} become 'Hi\n\nthere' before conversion.
            streamingMessage.Observe((dict) =>
            {
                if (streamingMessage.ContainsKey(-1))
                {
                    _editor.HTML = "...";
                }
                else
                {
                    var htmlContent = ConvertMarkdown(String.Join("", streamingMessage.OrderBy(kv => kv.Key).Select(kv => AppendExtraLineIfNeed(kv.Value))));
                    _editor.HTML = htmlContent;
                }
            });

            // To and Cc are sent as display names, not as addresses.
            await API.ChatAI.GenerateEmail(_activeChat.UID, new ChatAIDraftEmailRequest()
            {
                Text = div.textContent,
                Subject = _sourceEmailSubject,
                To = _toBox.GetEmails().Select(c => c.DisplayName).ToArray(),
                Cc = _ccBox.GetEmails().Select(c => c.DisplayName).ToArray(),
                Style = style,
            });

            await tcs.Task;

            // Cleared so that WhenRemoved no longer cancels this finished chat.
            _activeChat = null;

            _replyWithAI.Children(GetAIButtons());
            // Setting _editor.HTML replaced the body during streaming, so the quoted source email
            // is set on the editor again.
            if (!string.IsNullOrWhiteSpace(_sourceEmail)) _editor.SetPreviousEmail(_sourceEmail);
        }

        /// <summary>
        /// False until the first debounce timer fires; that first firing saves nothing and only
        /// flips this flag.
        /// </summary>
        private bool _skippedFirstDraftSave = false;

        // Add an extra line at the end, just to make it easier to merge multiple pieces when continuing
        private static string AppendExtraLineIfNeed(string value)
        {
            // Only a trailing newline is doubled: 'a\n' becomes 'a\n\n', while 'a' is left
            // unchanged.
            if (value.EndsWith("\n"))
                return value + "\n";
            else
                return value;
        }

        /// <summary>
        /// Hosts the composer in a modal of 85% of the viewport over the content area and records
        /// it in _modal, which switches sending, draft deletion and draft switching to modal
        /// behaviour. The close button and Escape hide the modal only when it is topmost. Hiding
        /// triggers a fast draft save and drops the hotkey scope.
        /// </summary>
        internal void ShowAsModal()
        {
            string title = String.Empty;

            switch (_action)
            {
                case EmailAction.Compose:
                    title = t("Compose email");
                    break;
                case EmailAction.Reply:
                    title = t("Reply");
                    break;
                case EmailAction.ReplyAll:
                    title = t("Reply all");
                    break;
                case EmailAction.Forward:
                    title = t("Forward email");
                    break;
            }

            var modal = UI.Modal().H(85.vh()).W(85.vw()).NoLightDismiss();

            _closeButton.Show();
            _closeButton.Tooltip(
                UI.VStack().W(80).AlignItemsCenter().Children(
                UI.TextBlock(t("Close")).PT(8).PB(12),
                Mosaik.UI.Keys(Mosaik.FrontEnd.Components.Keys.Code.Escape).PB(8)
                 ),
                dismissible: true);
            _closeButton.OnClick(() =>
            {
                if (modal.IsTopmost)
                    modal.Hide();
            });

            modal.Content(_container.S());

            modal.OnHide(s =>
            {
                // Hiding schedules a 500 ms save instead of saving inline, so the last edits still
                // reach the server after the modal is gone.
                DebounceSaveDraft(_editor, true);
                Hotkeys.DeleteScope(_hotKeysScope);
            });

            modal.OnShow(_ =>
            {
                CommandManager.RegisterHandler(modal, ke =>
                {
                    // Returning false passes the key on and leaves Escape and Enter to the AI
                    // prompt's own handler.
                    if (_hasOpenChildModal)
                        return false;

                    switch (ke.key)
                    {
                        case "Escape":
                            if (modal.IsTopmost)
                                modal.Hide();

                            return true;
                        case "Enter":
                            if (ElectronBridge.OS == OS.MacOS)
                            {
                                if (ke.metaKey && !ke.shiftKey && !ke.altKey && !ke.ctrlKey)
                                {
                                    _sendButton.Render().click();
                                    return true;
                                }
                            }
                            else
                            {
                                if (ke.ctrlKey && !ke.shiftKey && !ke.altKey)
                                {
                                    _sendButton.Render().click();
                                    return true;
                                }
                            }
                            break;
                    }

                    return false;
                }, true);
            });

            _modal = modal;

            // Show the composer modal
            UI.ShowModalOverContentArea(modal.LightDismiss());
        }

        /// <summary>
        /// Fills every field from a stored draft, including its task UID, which replaces the one
        /// passed in. Attachments found along _HasAttachment edges replace the list only when at
        /// least one exists, so an empty result keeps the current list. The AI row is shown only if
        /// a source email has already been loaded.
        /// </summary>
        private async Task PreloadDraftEmail(UID128 draftUID)
        {
            var draftEmail = await API.Desktop.GetDraftEmail(draftUID);
            var subject = draftEmail.Subject ?? "";

            _editor.HTML = draftEmail.HTMLBody;
            _toBox.SetInitialSelected(draftEmail.ToUIDs);
            _ccBox.SetInitialSelected(draftEmail.CcUIDs);
            _bccBox.SetInitialSelected(draftEmail.BccUIDs);
            _taskUID = draftEmail.TaskUID;
            _subjectBox.Text = subject;
            _draftEmailUID = draftUID;

            if (!string.IsNullOrEmpty(_sourceEmail) && Mosaik.App.InterfaceSettings.HasChatAI)
                _replyWithAI.Show();

            // Sync draft attachments
            var attachmentResult = await API.Query.StartAt(draftUID).Out(null, "_HasAttachment").TakeAll().GetAsync();

            if (attachmentResult.Count > 0)
            {
                _attachements.Value = attachmentResult.Nodes.Select(
                    n => new EmailAttachemnt() { Node = n }
                ).ToArray();
            }
        }

        /// <summary>
        /// Draft attachments might take a bit loading on the server. When used locally need to manually reload the attachments with the final UIDs.
        /// </summary>
        /// <returns></returns>
        private async Task ReFetchUploadedDraftAttachments()
        {
            // The list is replaced only when the server count matches the local count, so local
            // entries turn into uploaded nodes only once all of them have arrived; 3 local entries
            // against 2 server results keeps the local list.
            var attachmentResult = await API.Query.StartAt(_draftEmailUID).Out(null, "_HasAttachment").TakeAll().GetAsync();

            if (attachmentResult.Count > 0 && attachmentResult.Count == _attachements.Value.Length)
            {
                _attachements.Value = attachmentResult.Nodes.Select(
                    n => new EmailAttachemnt() { Node = n }
                ).ToArray();
            }
        }

        /// <summary>
        /// Loads the email being answered or forwarded and prefixes its subject: 'RE: ' for reply
        /// and reply all, 'FW: ' for forward, nothing for compose. It prepares three values: the
        /// full quoted HTML for the editor, the body alone for the AI, and a sanitized subject. The
        /// AI row appears once the quote is non-empty and chat AI is enabled.
        /// </summary>
        private async Task PreloadSourceEmail(UID128 sourceEmailUID, EmailAction action)
        {
            var previousEmail = await API.Desktop.GetPreviousEmail(sourceEmailUID);
            var subject = previousEmail.Subject ?? "";

            switch (action)
            {
                case EmailAction.Reply:

                    subject = t("RE: ") + subject;

                    break;
                case EmailAction.ReplyAll:

                    subject = t("RE: ") + subject;

                    break;
                case EmailAction.Forward:

                    subject = t("FW: ") + subject;

                    break;
            }

            _subjectBox.Text = subject;

            _sourceEmail = await FormatSourceEmail(previousEmail, false, action);
            _sourceEmailText = await FormatSourceEmail(previousEmail, true, action);
            _sourceEmailSubject = await DOMPurify.Sanitize(previousEmail.Subject);
            _editor.SetPreviousEmail(_sourceEmail);

            if (!string.IsNullOrEmpty(_sourceEmail) && Mosaik.App.InterfaceSettings.HasChatAI)
                _replyWithAI.Show();
        }

        /// <summary>
        /// Produces the quoted source email as sanitized HTML. The body comes from HTMLBody, or
        /// from TextBody when HTMLBody is empty. Text starting with '&lt;' is kept as HTML, and any
        /// other text is escaped by assigning innerText and reading innerHTML, so 'a&lt;b' becomes
        /// 'a&amp;lt;b'. In the dark theme, HTML bodies pass through ThemeHelper.MakeDark. With
        /// onlyBody set, only the body is returned; otherwise a style block, an action-specific
        /// separator and a header block go in front of it.
        /// </summary>
        private async Task<string> FormatSourceEmail(DraftEmail previousEmail, bool onlyBody, EmailAction action)
        {
            string body;
            if (string.IsNullOrEmpty(previousEmail.HTMLBody))
            {
                var temp = document.createElement("div");

                // This let's us preserve any text that was originally HTML
                if (previousEmail.TextBody is not null && previousEmail.TextBody.StartsWith("<"))
                {
                    body = await DOMPurify.Sanitize(UI.Theme.IsDark ? ThemeHelper.MakeDark(previousEmail.TextBody) : previousEmail.TextBody);
                }
                else
                {
                    temp.innerText = previousEmail.TextBody ?? "";

                    body = await DOMPurify.Sanitize(temp.innerHTML);
                }
            }
            else
            {
                body = await DOMPurify.Sanitize(UI.Theme.IsDark ? ThemeHelper.MakeDark(previousEmail.HTMLBody) : previousEmail.HTMLBody);
            }

            if (onlyBody)
            {
                return body;
            }

            // Address lists are escaped first so that 'Name <addr>' shows as text, then joined one
            // per line with <br> and sanitized.
            var from = await DOMPurify.Sanitize(ReplaceAngles(previousEmail.From).Join("<br>"));
            // 'r' is the RFC 1123 pattern; without a Sent date this is null and the Sent line
            // prints empty.
            var sent = previousEmail.Sent?.ToString("r");
            var to = await DOMPurify.Sanitize(ReplaceAngles(previousEmail.TO).Join("<br>"));
            var cc = await DOMPurify.Sanitize(ReplaceAngles(previousEmail.CC).Join("<br>"));
            var subject = await DOMPurify.Sanitize(previousEmail.Subject);

            // The Cc line appears only when the joined, sanitized CC list is not blank.
            var html = string.IsNullOrWhiteSpace(cc) ? $"<div class='TQYvMBiVl'><div class='M9LPxeEDTY0 QMba15g1yTj7 allowTextSelection'> <div> <div> <div dir='ltr'> <div> <div dir='ltr' id='x_divRplyFwdMsg' style='font-size:16px;font-weight:300;'> <font face='Calibri,sans-serif' style='font-size:11pt;'> <b>From:</b> {from}<br><b>Sent:</b> {sent}<br><b>To:</b> {to}<br><b>Subject:</b> {subject}</font> <div style='font-size:16px;font-weight:300;'>&nbsp;</div></div><div style='font-size:16px;font-weight:300;text-align:left;display:block;width:100%;margin:0 auto;padding:0;line-height:1.6em;'>{body}</div></div></div></div></div></div></div>"
            : $"<div class='TQYvMBiVl'><div class='M9LPxeEDTY0 QMba15g1yTj7 allowTextSelection'> <div> <div> <div dir='ltr'> <div> <div dir='ltr' id='x_divRplyFwdMsg' style='font-size:16px;font-weight:300;'> <font face='Calibri,sans-serif' style='font-size:11pt;'> <b>From:</b> {from}<br><b>Sent:</b> {sent}<br><b>To:</b> {to}<br><b>Cc:</b> {cc}<br><b>Subject:</b> {subject}</font> <div style='font-size:16px;font-weight:300;'>&nbsp;</div></div><div style='font-size:16px;font-weight:300;text-align:left;display:block;width:100%;margin:0 auto;padding:0;line-height:1.6em;'>{body}</div></div></div></div></div></div></div>";

            var style = "<style>.TQYvMBiVl{margin-left: 31px;}.TQYvMBiVl{font-size: 15px; font-weight: 400;} .M9LPxeEDTY0{border-left: 1px solid var(--neutralTertiaryAlt);}.M9LPxeEDTY0{padding: 0 16px;}.QMba15g1yTj7{overflow-y: auto; -ms-overflow-style: -ms-autohiding-scrollbar; scrollbar-color: var(--neutralTertiaryAlt) transparent; scrollbar-width: thin;}.allowTextSelection{-webkit-touch-callout: text; -webkit-user-select: text; -moz-user-select: text; -ms-user-select: text; user-select: text; cursor: auto;}</style>";
            var seperatorFormat = " <div dir='ltr' id='x_divRplyFwdMsg' style='font-size:16px;font-weight:300;'> <font face='Calibri,sans-serif' style='font-size:11pt;'> {0} </div>";

            string seperator;

            // Compose gets a plain rule, replies get an 'On <date> <from> wrote:' line (the date
            // is left out when unknown), and forwards get a forwarded-message banner; any other
            // action value throws.
            switch (action)
            {
                case EmailAction.Compose:
                    seperator = $"<hr tabindex='-1' style='display:inline-block; width:98%'>";
                    break;
                case EmailAction.Reply:
                case EmailAction.ReplyAll:
                    seperator = string.Format(seperatorFormat, $"{(previousEmail.Sent is not null ? "On " + previousEmail.Sent.Value.ToString("r") : "")} {from}  wrote:");
                    break;
                case EmailAction.Forward:
                    seperator = string.Format(seperatorFormat, $"------------- Forwarded message ------------");
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }

            // Order is style block, then separator, then the header block and body.
            var emailText = style + seperator + html;

            return emailText;
        }

        /// <summary>
        /// Escapes only &lt; and &gt;, so 'Name &lt;addr&gt;' becomes 'Name &amp;lt;addr&amp;gt;';
        /// ampersands and quotes are left as they are.
        /// </summary>
        private string[] ReplaceAngles(string[] senders)
        {
            return senders.Map(s => s.Replace("<", "&lt;").Replace(">", "&gt;"));
        }

        /// <summary>
        /// Sends the composed email by way of its draft. It cancels the pending save timer, refuses
        /// when To, CC and BCC are all empty, saves the draft and sends by the saved UID. The modal
        /// or window gets the 'email-being-sent' and then the 'email-sent' CSS class and closes
        /// after 500 ms. On failure the classes are removed, a toast is shown and the exception is
        /// rethrown to the caller.
        /// </summary>
        private async Task SendEmailAsync()
        {
            if(_saveDraftDebounce != 0)
                window.clearTimeout(_saveDraftDebounce);

            // One recipient in any of the three boxes is enough; with none, a tooltip on the To
            // box is shown for 1000 ms.
            if (_toBox.GetEmails().Length + _ccBox.GetEmails().Length + _bccBox.GetEmails().Length == 0)
            {
                Tippy.HideAll();
                Tippy.ShowFor(_toBox, UI.TextBlock(t("You forgot to add a recepient")), out var hide);

                window.setTimeout(_ => hide(), 1000);

                return;
            }

            // Saves an extra check for when the person clicks the send button right after loosing focus on the editor to add an attachment
            _editor.TriggerInsertPreviousEmail();

            // Save draft & ready email for send
            await SaveEmailDraftEmailAsync();

            if (_draftEmailUID is null || _lastDraftSaveFailed)
            {
                // A null UID shouldn't happen (if it did then our edge-case to prevent concurrent saving failed); a failed save also stops the send
                UI.Toast().Error("Failed to send email.");
                return;
            }

            // A set _modal means modal mode; otherwise this composer owns the window and closes it
            // through the desktop API.
            if (_modal != null)
            {
                try
                {
                    _modal.Class("email-being-sent");
                    // Send email
                    await API.Desktop.SendEmail(_draftEmailUID);
                    _modal.Class("email-sent");
                    await Task.Delay(500); // Give the 'done' animation time to play out
                    _modal.Hide();
                    NodePreview.CloseAll();

                    Analytics.Track(Analytics.EventType.SendEmail);
                }
                catch (Exception e)
                {
                    _modal.RemoveClass("email-being-sent");
                    _modal.RemoveClass("email-sent");
                    UI.Toast().Error("Failed to send email: " + e.Message);
                    throw;
                }
            }
            else
            {
                // Standalone window (not batch send)
                try
                {
                    _emailContainer.Class("email-being-sent");

                    // Send email
                    await API.Desktop.SendEmail(_draftEmailUID);

                    _emailContainer.Class("email-sent");

                    await Task.Delay(500); // Give the 'done' animation time to play out

                    await API.Desktop.CloseEmailWindow();

                    NodePreview.CloseAll();

                    Analytics.Track(Analytics.EventType.SendEmail);
                }
                catch (Exception e)
                {
                    _emailContainer.RemoveClass("email-being-sent");
                    _emailContainer.RemoveClass("email-sent");
                    UI.Toast().Error("Failed to send email: " + e.Message);
                    throw;
                }
            }
        }

        /// <summary>
        /// Static, so it is shared by every composer instance; a save started while another is in
        /// flight first waits for that one.
        /// </summary>
        static Task _saveEmailDraftEmailTask = null;
        /// <summary>
        /// Waits for any save in flight, then starts a new save and publishes its task so that
        /// later callers wait on it; SendEmailAsync relies on this to save after a debounced save
        /// that is already running.
        /// </summary>
        private async Task SaveEmailDraftEmailAsync()
        {
            var runningSaveDraftTask = _saveEmailDraftEmailTask;

            // Do not ever allow this method to run in parallel as this may cause concurrency issues
            if (runningSaveDraftTask is not null)
                await runningSaveDraftTask;

            _saveEmailDraftEmailTask = SaveEmailDraftEmailAsyncInternal();

            await _saveEmailDraftEmailTask;
        }
        /// <summary>
        /// Snapshots all fields into a DraftEmail and saves it. _lastDraftSaveFailed is set first
        /// and cleared only after the server returns, so an exception leaves it true. The finally
        /// block clears the in-progress flag and the shared task. After a successful save the
        /// attachments are re-read so that local files can turn into uploaded nodes.
        /// </summary>
        private async Task SaveEmailDraftEmailAsyncInternal()
        {
            _currentlySavingDraft = true;
            _lastDraftSaveFailed = true;

            // Attachments are sent as node UID strings or, for local files, as full paths;
            // TextBody is sent empty, so only the HTML body carries content.
            var emailToSend = new DraftEmail()
            {
                HTMLBody = _editor.HTML,
                Action = _action,
                TO = _toBox.GetEmails().Select(t => t.Email).ToArray(),
                CC = _ccBox.GetEmails().Select(t => t.Email).ToArray(),
                BCC = _bccBox.GetEmails().Select(t => t.Email).ToArray(),
                TaskUID = _taskUID,
                Subject = _subjectBox.Text,
                SourceEmail = _sourceEmailUID,
                DraftMessageUID = _draftEmailUID,
                CalendarEvent = _sourceCalendarEvent?.UID,
                Attachments = _attachements.Value.Select(a => a.Node is not null ? a.Node.UID + "" : a.LocalFile.FullPath).ToArray(),
                TextBody = ""
            };

            try
            {
                _savingDraft.StartSaving();

                // Save email draft & get UID
                _draftEmailUID = await API.Desktop.SaveDraft(emailToSend);
                // Reached only when SaveDraft returned; the UID it returned is now the target of
                // every later save and of the send.
                _lastDraftSaveFailed = false;

                _savingDraft.SuccessfulSave();

                await ReFetchUploadedDraftAttachments();
            }
            catch (Exception e)
            {
                _savingDraft.Failed(e.Message);
            }
            finally
            {
                _currentlySavingDraft = false;
                _saveEmailDraftEmailTask = null;
            }
        }

        /// <summary>
        /// Renders the outer container, which holds the fields, the editor and the send bar.
        /// </summary>
        public HTMLElement Render() => _container.Render();
    }
}
