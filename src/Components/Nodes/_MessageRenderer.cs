/*
 * Renders message nodes as cards in three forms: a compact chat bubble, a search-box result
 * header, and a full preview that loads the surrounding conversation. Both body builders parse the
 * stored HTML into a DOM bubble. They rewrite in-app node links so a click opens a node preview
 * instead of changing the hash. When only AI-sourced text exists, they load the markdown
 * libraries, store the converted HTML back on the node or message, and build again. Footer labels
 * show the time, channel, a reply count that opens a modal listing the replies, and attachments.
 * AI messages skip the preview and route to their chat.
 */
using Mosaik.API;
using static Mosaik.FrontEnd.Components.AsLabels;
using Mosaik.FrontEnd.Helpers;
using Mosaik.Schema;
using System;
using System.Linq;
using System.Threading.Tasks;
using Tesserae;
using TNT;
using UID;

namespace Mosaik.Components.Nodes
{
    /// <summary>
    /// Holds no state; instances only supply the style values below, which is why
    /// CompactViewForSearchBox can build its header from a fresh instance.
    /// </summary>
    internal sealed class _MessageRenderer : INodeRenderer
    {

        #region INodeStyle
        public string NodeType => GeneratedSchema._Message.Name;
        public string DisplayName => T.t("Message");
        public string LabelField => GeneratedSchema._Message.Title;
        public string Color => "#4B53BC";
        public string Icon => "comments";
        #endregion

        #region INodeRenderer
        /// <summary>
        /// The header carries only the author bubble, or nothing when there is no author. The body
        /// is the compact bubble with the full footer.
        /// </summary>
        public CardContent CompactView(Node node)
            => UI.CardContent(
                header: UI.Header(style: this,
                                  node: node,
                                  title: CreateCompactTitle(node)),
                body: CreateBody(node, compactView: true))
                     .UseMessageStyle();

        /// <summary>
        /// Writes the author's photo URL into imageUrl as a side effect, and leaves it untouched
        /// when the node has no author. The compact body goes into the header's title slot and the
        /// body stays null, so the text shows inline with the header.
        /// </summary>
        public static CardContent CompactViewForSearchBox(Node node, SettableObservable<string> imageUrl)
        { 
            if (node.HasOwnProperty(_Message.Author))
            {
                var author = node.GetUID128(_Message.Author);
                imageUrl.Value = _UserRenderer.GetUserPhotoUrl(author);
            }

            return UI.CardContent(
                    header: UI.Header(style: new _MessageRenderer(),
                                      node: node,
                                      title: CreateBody(node, compactView: true).Class("rendered-search-result-message")),
                    body: null
                ).UseMessageStyle();
        }

        /// <summary>
        /// Returns null after navigating when the node is an AI message, so callers must expect a
        /// null card.
        /// </summary>
        public async Task<CardContent> PreviewAsync(Node node, Tesserae.Parameters state)
        {
            if (ChatAIView.IsAIMessage(node))
            {
                // Follows the _OwnedBy edge to the owning _MessageChannel. Single() throws unless
                // exactly one channel UID comes back.
                var chatUID = (await Query.StartAt(node.UID).Out("_MessageChannel", "_OwnedBy").GetUIDsAsync()).UIDs.Single();
                Router.Navigate(DefaultRoutes.ChatAI.OpenChat(chatUID, false, node.UID));

                return null;
            }
            return UI.CardContent(
                header: UI.Header(style: this,
                                  node: node,
                                  title: CreateTitle(node)),
                body: CreateBody(node, compactView: false))
                     .PreviewWidth(80.vw())
                     .PreviewHeight(80.vh());
        }

        public async Task<IComponent> ViewAsync(Node node, Tesserae.Parameters state)
        {
            var preview = await PreviewAsync(node, state);
            // A null preview means the router already moved to the AI chat, so an empty component
            // is shown instead.
            if (preview is null) return UI.Empty();
            return preview.Merge();
        }

        #endregion

        #region Internal Helpers

        /// <summary>
        /// Both branches depend on node["HTML"]. The deferred branch fills that field first, so the
        /// recursive call builds from the converted HTML.
        /// </summary>
        private static IComponent CreateBody(Node node, bool compactView)
        {
            var html = node.GetString("HTML");
            // Conversion only happens when HTML is empty, Source is an AI source and Text is
            // non-empty. Otherwise an empty HTML yields an empty bubble.
            if (string.IsNullOrEmpty(html) && ChatAIView.IsAISource(node.GetString("Source")) && !string.IsNullOrEmpty(node.GetString("Text")))
            {
                // Convert the markdow to HTML...
                return UI.Defer(async () =>
                {
                    await ChatAIView.LoadLibraries();
                    // Writing into the node caches the conversion, so later renders of the same
                    // node object take the direct path.
                    node["HTML"] = ChatAIView.ConvertMarkdown(node.GetString("Text"));
                    
                    return CreateBody(node, compactView).S();
                });
            }

            // Parsing the HTML into a detached div lets the anchors be queried and rewired before
            // anything is mounted.
            var messageContent = UI.DIV(UI.Raw(html));

            // Go through the links and if they are links to node edits, update them to call the preview.
            // This overrides the default functionality of the onpopstate event to update the page.
            foreach (H5.Core.dom.HTMLAnchorElement link in messageContent.querySelectorAll<H5.Core.dom.HTMLAnchorElement>("a"))
            {
                var href = link.getAttribute("href");
                // Only hrefs with the exact "/#/node/" prefix are considered. For example,
                // "/#/node/XYZ" leaves uidContent "XYZ".
                if (href == null || !href.StartsWith("/#/node/"))
                    continue;

                var uidContent = href.Substring("/#/node/".Length);
                // A suffix that fails LooksValid keeps its normal link behaviour.
                if (!UID128.LooksValid(uidContent))
                    continue;

                // preventDefault stops the hash change, so the node opens in a preview and the
                // page stays put.
                link.onclick = e =>
                {
                    NodePreview.For(new UID128(uidContent));
                    e.preventDefault();
                };
            }

            // The compact form wraps the bubble and the footer in a message-container div. The
            // full form delegates to the in-context list, which fetches and rebuilds the message
            // itself.
            if (compactView)
            {
                messageContent.classList.add("message-bubble");
                var footer = CreateFooterLabels(node, showChannel: true, showReplies: true, showAttachments: true, textSize: TextSize.Tiny)
                                    .Class("message-footer");
                var messageBubble = UI.Div(UI._("message-container"), messageContent, footer.Render());

                return UI.Raw(messageBubble);
            }
            else
            {
                messageContent.style.display = "block";
                return MessageInContextRenderer(node);
            }
        }

        #region Footer Renderer
        /// <summary>
        /// The created-time label is always present. Each optional label gets 8px of left padding,
        /// and a disabled label becomes an empty component so the stack keeps the same shape.
        /// </summary>
        internal static IComponent CreateFooterLabels(Node node, bool showChannel, bool showReplies, bool showAttachments, TextSize textSize) 
            => UI.HStack().WS()
                    .Children(
                        CreatedLabel(node.Timestamp, textSize),
                        showChannel ? ChannelLabel(node.UID, textSize).PL(8) : UI.Empty(),
                        showReplies ? RepliesLabel(node.UID, textSize).PL(8) : UI.Empty(),
                        showAttachments ? AttachmentsLabel(node.UID, textSize).PL(8) : UI.Empty());

        /// <summary>
        /// OpenExternalCommand may return an empty component when the URL is not recognised, so the
        /// appended slot can be blank.
        /// </summary>
        internal static IComponent[] CreateFooterCommands(Node node, bool withExternalLink)
        {
            return withExternalLink
                        ? NodeCardCommands.For(node)
                            .Append(OpenExternalCommand(node))
                            .ToArray()
                        : NodeCardCommands.For(node);
        }
        #endregion

        /// <summary>
        /// Runs fire-and-forget on Task.Run, so errors in fetching or building are not seen by the
        /// caller.
        /// </summary>
        private static void ShowRepliesPreview(UID128 uid)
        {
            // Scan for replies and show as a preview...
            Task.Run(async () =>
            {
                var target = await Mosaik.API.Nodes.GetAsync(uid);
                // Builds the header through the registered message renderer rather than this
                // instance, so the modal matches whatever renderer serves _Message.
                var messageRender = NodeRenderer.GetFor(GeneratedSchema._Message.Name);
                var compactView = messageRender.CompactView(target);
                var preview = compactView.Merge();

                // This search will search for all messages that are connected
                // via Reply relationships
                var area = UI.SearchArea(autoOpenIfCached: true)
                             .OnSearch((Schema.SearchRequest sr) => sr.WithTargetQuery(Query.StartAt(uid)
                                                                                            .Out(GeneratedSchema._Message.Name, GeneratedSchema._Message.__HasReply)
                                                                                            .TakeAll())
                                                                      .WithSortMode(SortModeEnum.Descending))
                             .Renderer(r => r.WithoutRanking()
                                             .WithNoResultsMessage(sr => UI.TextBlock(string.IsNullOrWhiteSpace(sr.Query.Value) ? T.t("There aren't any replies to this message") : T.t("No messages match your query")).Secondary().PT(16)));

                // The modal footer hides the replies label because the replies are already listed
                // in the content. The commands include the external link.
                UI.Modal(preview)
                  .Height(80.vh())
                  .Width(80.vw())
                  .SetFooter(CreateFooterLabels(target, showChannel: true, showReplies: false, showAttachments: false, textSize: TextSize.Small))
                  .SetFooterCommands(CreateFooterCommands(target, withExternalLink: true))
                  .LightDismiss()
                  .Content(UI.VStack().S().Children(UI.HorizontalSeparator("Replies").Left(),
                                                    area.WS().H(10).Grow(1)))
                  .Show();
            });
        }

        #region Title Render Helpers

        /// <summary>
        /// Returns the stack at once. Author contact titles found through __HasAuthor are appended
        /// when the neighbor lookup calls back, so the title can fill in after it is shown.
        /// </summary>
        private static IComponent CreateTitle(Node node)
        {
            var title = (UI.HStack().WS()
                                    .Children(UI.TextBlock(T.t("Message from")).Secondary().PR(8)))
                        as Stack;

            Aggregated.GetNodeNeighbors(node.UID, GeneratedSchema._Contact.Name, GeneratedSchema._Message.__HasAuthor, (authorContacts) =>
            {
                foreach (var label in authorContacts.Select(a => _ContactRenderer.CreateTitle(a, 24.px())))
                {
                    title.Add(label);
                }
            });

            return title;
        }

        /// <summary>
        /// Shows a 24px author bubble when the Author property is set, otherwise nothing.
        /// </summary>
        private static IComponent CreateCompactTitle(Node node)
        {
            if (node.HasOwnProperty(_Message.Author))
            {
                var author = node.GetUID128(_Message.Author);
                return _ContactRenderer.CreateBubble(author, 24.px(), 24.px());
            } else
            {
                return UI.Empty();
            }
        }
        #endregion

        /// <summary>
        /// Reads the message's Url field and defers to the string overload.
        /// </summary>
        internal static IComponent OpenExternalCommand(Node node)
        {
            var url = node.GetString(_Message.Url);
            return OpenExternalCommand(url);
        }

        internal static IComponent OpenExternalCommand(string url)
        {

            // TryMatchUrl can rewrite url by ref, and the rewritten value is the one linked. A
            // uicon, when present, takes precedence over the plain icon.
            if (ExternalLinksHelper.TryMatchUrl(ref url, out var name, out var icon, out var uicon))
            {
                if (uicon != null)
                    return NodeCardCommands.CreateLink(uicon.Value, T.t($"Open on {name}"), url);

                return NodeCardCommands.CreateLink(icon, T.t($"Open on {name}"), url);
            }
            else
            {
                return UI.Empty();
            }
        }

        #endregion

        #region Labels
        /// <summary>
        /// Shows the timestamp in humanized form, with 4px of right padding to separate it from the
        /// next label.
        /// </summary>
        private static IComponent CreatedLabel(DateTime timestamp, TextSize textSize)
            => UI.TextBlock(timestamp.Humanize())
                 .SetTextSize(textSize)
                 .PR(4);

        #region Message Renderer
        /// <summary>A message of the context the server returns, as a node.</summary>
        private static IComponent MessageComponent(Node message, bool highlighted = false) => MessageComponent(ChatMessageData.FromNode(message), highlighted);

        /// <summary>
        /// Builds one row: a sender bubble, the body growing to fill the space, then any
        /// external-link command.
        /// </summary>
        private static IComponent MessageComponent(ChatMessageData message, bool highlighted = false)
        {
            // Clicking the sender bubble previews the message's UID, not the sender's.
            var senderIcon = UI.Button("")
                                        .ReplaceContent(_ContactRenderer.CreateBubble(message.SenderUID))
                                        .OnClick((s, e) => NodePreview.For(message.UID), clicked: true);

            var content = CreateBody(message);

            var external = OpenExternalCommand(message.ExternalLink);

            var row = UI.HStack().WS()
                                 .Children(senderIcon.AlignEnd(),
                                           UI.Raw(content).W(10).Grow(1),
                                           external);

            // The class is added after the row is built. That still works because the row holds
            // the same content component.
            if (highlighted)
                content.Class("message-highlighted");

            return row;
        }

        /// <summary>
        /// Mirrors the node overload, but always uses the compact bubble. Its footer has no channel
        /// label, and the attachments label gets no left padding.
        /// </summary>
        private static IComponent CreateBody(ChatMessageData message)
        {
            var html = message.HTML;
            if (string.IsNullOrEmpty(html) && ChatAIView.IsAISource(message.Source) && !string.IsNullOrEmpty(message.Text))
            {
                // Convert the markdow to HTML...
                return UI.Defer(async () =>
                {
                    await ChatAIView.LoadLibraries();
                    // Stores the converted HTML on the message object, so the recursive call
                    // builds from it.
                    message.HTML = ChatAIView.ConvertMarkdown(message.Text);

                    return CreateBody(message).S();
                });
            }

            var messageContent = UI.DIV(UI.Raw(message.HTML));

            foreach (H5.Core.dom.HTMLAnchorElement link in messageContent.querySelectorAll<H5.Core.dom.HTMLAnchorElement>("a"))
            {
                var href = link.getAttribute("href");
                if (href == null || !href.StartsWith("/#/node/"))
                    continue;

                var uidContent = href.Substring("/#/node/".Length);
                if (!UID128.LooksValid(uidContent))
                    continue;

                link.onclick = e =>
                {
                    NodePreview.For(new UID.UID128(uidContent));
                    e.preventDefault();
                };
            }

            messageContent.classList.add("message-bubble");
            var footer = UI.HStack().WS()
                                    .AlignItemsCenter()
                                    .Children(
                                        CreatedLabel(message.Timestamp.DateTime, TextSize.Tiny),
                                        RepliesLabel(message.UID, TextSize.Tiny).PL(8),
                                        AttachmentsLabel(message.UID, TextSize.Tiny))
                                    .Class("message-footer");


            var messageBubble = UI.Div(UI._("message-container"), messageContent, footer.Render());

            return UI.Raw(messageBubble);
        }

        /// <summary>
        /// Fetches up to maxPrevious and maxNext neighbours, 10 each by default, in a single
        /// deferred call.
        /// </summary>
        private static IComponent MessageInContextRenderer(Node node, int maxPrevious = 10, int maxNext = 10)
            => UI.Defer(async () =>
            {
                var messages = UI.VStack().S().ScrollY();
                var context = await Mosaik.API.ChatMessages.GetMessageContext(node.UID, maxPrevious, maxNext);

                // Show the next ones...
                foreach(var message in context.NextMessages.Reverse())
                {
                    messages.Add(MessageComponent(message));
                }

                // Show the main one
                var messageContent = MessageComponent(context.Message, highlighted: true).WS().Render();
                messages.Add(UI.Raw(messageContent));

                // Show the previous ones
                foreach (var message in context.PreviousMessages)
                {
                    messages.Add(MessageComponent(message));
                }

                // Scroll the message into view
                Tesserae.DomObserver.WhenMounted(messageContent, () => messageContent.scrollIntoView(true));
                
                return messages;
            }).S();
        #endregion

        /// <summary>
        /// Links to _FileEntry neighbours over __HasAttachment, and renders nothing when there are
        /// none.
        /// </summary>
        internal static IComponent AttachmentsLabel(UID128 uid, TextSize textSize)
            => uid.NeighborsLinks(GeneratedSchema._FileEntry.Name,
                                  GeneratedSchema._Message.__HasAttachment,
                                  empty: () => UI.Empty(),
                                  textSize: textSize);

        /// <summary>
        /// Links to the owning _MessageChannel over the _OwnedBy edge, the same edge PreviewAsync
        /// follows for AI messages.
        /// </summary>
        private static IComponent ChannelLabel(UID128 uid, TextSize textSize)
            => uid.NeighborsLinks(GeneratedSchema._MessageChannel.Name,
                                  "_OwnedBy",
                                  empty: () => UI.Empty(),
                                  textSize: textSize);

        /// <summary>
        /// Counts __HasReply neighbours asynchronously. A zero count renders nothing. A count of 3
        /// renders a button labelled "3" that opens the replies modal.
        /// </summary>
        internal static IComponent RepliesLabel(UID128 uid, TextSize textSize)
            => UI.Defer(async () =>
            {
                var replies = await Aggregated.GetNeighborCountAsync(uid, GeneratedSchema._Message.Name, GeneratedSchema._Message.__HasReply);
                return replies > 0 ? UI.Button()
                                       .NoMargin()
                                       .NoPadding()
                                       .SetTextSize(textSize)
                                       .MinWidth(50.px())
                                       .SetIcon("fal fa-comment-alt-dots")
                                       .SetText(replies + "")
                                       .OnClick((s, e) => ShowRepliesPreview(uid), clicked: true)
                                   : UI.Empty();
            });
        #endregion
    }
}
