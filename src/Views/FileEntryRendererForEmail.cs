/*
 * Renders email file nodes in several UI forms and runs mailbox actions on them.
 * RenderEmailAsButtonResult builds a compact clickable card. CreateFullContentAsync writes the
 * email's HTML body into a sandboxed iframe, loads the other emails in the thread into a side
 * panel, builds a From/To/CC/BCC/Attachments header through MakeHeader and ContactLabels, and adds
 * reply and forward buttons when IsSupportedTaskType reports SendMail. CreateCompactView shows a
 * short excerpt of the body. The archive, delete and move actions call the desktop API and then
 * collapse the open preview and any rendered results, found by node UID in shared global
 * dictionaries; MarkRead and MarkUnread instead redraw those results from a freshly fetched node.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using H5;
using Mosaik.Components;
using static Mosaik.FrontEnd.Components.AsLabels;
using Mosaik.FrontEnd.Desktop;
using Mosaik.Helpers;
using Mosaik.Schema;
using TNT;
using Tesserae;
using UID;
using static Tesserae.UI;
using static TNT.T;
using Mosaik.API;

namespace Mosaik.Views
{
    static class FileEntryRendererForEmail
    {
        /// <summary>
        /// Builds a full-width button whose content is one row: an email icon, then the node's
        /// label and its humanized timestamp stacked vertically. CreateFullContentAsync uses it for
        /// each entry in the thread panel.
        /// </summary>
        public static Button RenderEmailAsButtonResult(Node node, INodeCustomStyle nodeRenderer)
        {
            var icon = "./assets/img/icons/email.svg";
            IComponent contactImage = Tesserae.UI.Image(icon).Class("rendered-search-result-image").W(24).H(24).Contain();

            // The plain icon is replaced only when the node has a source and that source's display
            // has a non-empty image. In that case a wrapper div holds both the icon and the source
            // image, with the source image shifted 4px to the right.
            if (node.TryGetSource(out var source))
            {
                var display = Sources.GetSourceDisplay(source, true, true);
                if (!string.IsNullOrEmpty(display.Image))
                {
                    contactImage = Raw(Tesserae.UI.Div(_("rendered-search-result-image-with-source"), 
                        contactImage.Render(), 
                        Tesserae.UI.Image(_("result-source-image", null, display.Image, null, null, null, null, null, null, null, null, null, null,
                            null, s => s.right = "-4px"))));
                }
            }

            var label = nodeRenderer.GetLabel(node);

            var stack = HStack()
                .WS()
                .AlignItemsCenter();

            stack.Add(contactImage);

            // The text column gets a small base width plus Grow(1), so it takes the space left
            // over in the row beside the image.
            stack.Add(VStack()
                    .PL(8.px())
                    .W(10)
                    .Grow(1)
                    .Children(
                        TextBlock(label).SemiBold().TextLeft(),
                        TextBlock(node.Timestamp.Humanize()).Tiny().TextLeft().PT(4.px())));

            // The button is created with empty text, and ReplaceContent then swaps in the image
            // and text row as its content.
            return Button("")
                .ReplaceContent(stack)
                .LessPadding()
                .WS();
        }

        /// <summary>
        /// Builds the full email view. It gets the body's blob UID, prepares the iframe and its
        /// load handlers, and starts the thread panel in the background without awaiting it. It
        /// then awaits the five header queries together and returns a stack of header rows, the
        /// split view and the action buttons.
        /// </summary>
        public static async Task<IComponent> CreateFullContentAsync(Node node, bool unreadStatus, Parameters state)
        {
            // The content endpoint returns the UID of the blob that holds the body HTML. This
            // request runs whether or not the node is indexed, but the result is only read in the
            // indexed branch.
            var blobUID = await REQ.New("files", "file", node.UID, "content", "email").GetAsync<UID128>();

            H5.Core.es5.RegExp highlighter = null;

            // state may be null. When it holds a "highlighter" entry, the text is compiled as a
            // JavaScript RegExp with the g, m and i flags (global, multiline, case-insensitive).
            // The 600 ms timer later uses it.
            if (state is object && state.TryGetValue("highlighter", out var highlighterText))
            {
                highlighter = new H5.Core.es5.RegExp(highlighterText, "gmi");
            }

            string htmlPreview;

            // There are three cases: an indexed node fetches its blob, a blocked node gets a fixed
            // message, and any other node gets a not-yet-indexed message. Both fixed messages are
            // bare spans, so they contain no html tag and later receive the fallback text styling.
            if (node.GetBool("Indexed"))
            {
                htmlPreview = await REQ.New("blob", blobUID).GetAsync();

                // A fragment that starts with div, p or span (in any case) is wrapped in html and
                // body tags, so the later html-tag check treats it as a full document and it keeps
                // its own styling. For example, "<p>Hi</p>" becomes
                // "<html><body><p>Hi</p></body></html>". Plain text stays unwrapped and gets the
                // app font instead.
                if (htmlPreview.StartsWith("<div", StringComparison.InvariantCultureIgnoreCase) ||
                    htmlPreview.StartsWith("<p", StringComparison.InvariantCultureIgnoreCase) ||
                    htmlPreview.StartsWith("<span", StringComparison.InvariantCultureIgnoreCase))
                {
                    htmlPreview = "<html><body>" + htmlPreview + "</body></html>";
                }
            }
            else if (node.GetBool("Blocked"))
            {
                htmlPreview = "<span>Invalid file content</span>";
            }
            else
            {
                htmlPreview = "<span>File not indexed yet</span>";
            }

            // In the dark theme the HTML goes through ThemeHelper.MakeDark before it is written
            // into the iframe.
            if (Tesserae.UI.Theme.IsDark)
            {
                htmlPreview = ThemeHelper.MakeDark(htmlPreview);
            }

            var iframe = Tesserae.UI.IFrame(_("border-0"));

            // This sandbox value grants only same-origin, so scripts inside the email do not run.
            // The surrounding code can still reach contentWindow and contentDocument to write,
            // style and measure the document.
            iframe.setAttribute("sandbox", "allow-same-origin");

            iframe.style.minHeight = "100px";
            // Inner scrolling is turned off, and the iframe's height is later set from its body's
            // scrollHeight. The iframe therefore grows to fit its content, and the Scroll()
            // wrapper in the split view does the scrolling.
            iframe.setAttribute("scrolling", "no");

            // The content is written when the empty iframe first loads. All the styling, resizing,
            // highlighting and hooks below depend on that written document.
            iframe.onload = e =>
            {
                CommandManager.HookOnIframe(iframe);

                iframe.contentWindow.document.write(htmlPreview);

                // A single style tag collects the rules. pre elements inherit the font, and the
                // two highlighted classes give matches from RecursiveHighlight their background.
                var styleTag = iframe.contentWindow.document.createElement("style").As<H5.Core.dom.HTMLStyleElement>();
                styleTag.type = "text/css";
                styleTag.appendChild(iframe.contentWindow.document.createTextNode("pre { font-family: unset; }"));
                styleTag.appendChild(iframe.contentWindow.document.createTextNode(".highlighted { background: #ffee99; font-weight: 700 !important; }"));
                styleTag.appendChild(iframe.contentWindow.document.createTextNode(".highlighted-minor { background: linear-gradient(90deg, #ffee9926, #ffee997a, #ffee9926); }"));

                // Content with no html tag (checked only in lower or upper case), such as plain
                // text or the status spans, gets break-spaces so its line breaks are kept. It also
                // gets the app's small font size and foreground color, both read from Tesserae CSS
                // variables.
                if (!htmlPreview.Contains("<html") && !htmlPreview.Contains("<HTML"))
                {
                    var fontSize = Color.EvalVar("--tss-font-size-small");
                    var color = Color.EvalVar("--tss-default-foreground-color");

                    iframe.contentWindow.document.body.style.whiteSpace = "break-spaces";
                    iframe.contentWindow.document.body.style.fontSize = fontSize;
                    iframe.contentWindow.document.body.style.color = color;
                    iframe.contentWindow.document.body.style.fontFamily = "sans-serif";
                    styleTag.appendChild(iframe.contentWindow.document.createTextNode("* { font-family: sans-serif; font-size: " + fontSize + "; color: " + color + "; }"));
                }

                // The style tag is attached to the head only after all of its rules have been
                // added.
                iframe.contentWindow.document.head.appendChild(styleTag);

                // After the inner document's own resources finish loading, the height is set again
                // from the body's scrollHeight.
                iframe.contentWindow.onload = _ =>
                {
                    iframe.style.height = iframe.contentDocument.body.scrollHeight + "px";
                    iframe.style.opacity = "0.99"; // trigger repaint so image styles are triggered
                };

                // for display:none elements
                iframe.contentWindow.onfocus = _ =>
                {
                    iframe.style.height = iframe.contentDocument.body.scrollHeight + "px";
                    iframe.style.opacity = "0.99"; // trigger repaint so image styles are triggered
                };

                // Three timers, at 300, 600 and 900 ms, measure the height again while the layout
                // settles. Each returns early if contentDocument is null. The 300 ms pass reads
                // the height before setting the 12px font, so the later passes pick up the size
                // after that change.
                H5.Core.dom.setTimeout(_ =>
                {
                    if (iframe.contentDocument is null) return;

                    iframe.style.height = iframe.contentDocument.body.scrollHeight + "px";
                    iframe.contentDocument.body.style.fontSize = "12px";
                }, 300);

                H5.Core.dom.setTimeout(_ =>
                {
                    if (iframe.contentDocument is null) return;

                    iframe.style.height = iframe.contentDocument.body.scrollHeight + "px";
                    iframe.contentDocument.body.style.fontSize = "12px";

                    // Highlighting happens only in the 600 ms pass, and only when a pattern was
                    // given. The 900 ms pass then measures again after the highlight markup may
                    // have changed the layout.
                    if (highlighter != null)
                    {
                        SearchRenderer.RecursiveHighlight(iframe.contentDocument.body, highlighter);
                    }
                }, 600);

                H5.Core.dom.setTimeout(_ =>
                {
                    if (iframe.contentDocument is null) return;

                    iframe.style.height = iframe.contentDocument.body.scrollHeight + "px";
                    iframe.contentDocument.body.style.fontSize = "12px";
                }, 900);

                // Both hooks attach to the written document, so they must run after
                // document.write.
                ElectronBridge.CaptureLinkClicks(iframe.contentWindow.document);

                ChatAIView.HookSelectionHandler(iframe.contentWindow.document, iframe);
            };

            // The left side holds the iframe in a scroll container. The right side is reserved at
            // 200px; the background thread task either fills it or closes it.
            var content = SplitView()
                .RightIsSmaller(200.px())
                .Left(Raw(iframe).Scroll());

            // The thread lookup is fire-and-forget, so the header and body do not wait for it.
            // With more than one UID in the thread, the right side gets a labeled list; with one
            // or none, the panel is closed. Each entry is deferred and fetches its own node when
            // it renders.
            Task.Run(async () =>
            {
                var threadUIDs = await API.Files.EmailsInThread(node.UID);

                if (threadUIDs.Length > 1)
                {
                    var nodeRenderer = NodeRenderer.GetFor(node.Type).As<INodeCustomStyle>();

                    content.Right(Label(t("Email Thread")).SetContent(VStack().ScrollY().Children(
                        threadUIDs.Select(e => Defer(async () =>
                        {
                            var emailThreadNode = await Nodes.GetAsync(e);

                            var card = RenderEmailAsButtonResult(emailThreadNode, nodeRenderer).Class("email-in-thread");

                            // The entry for the email being viewed is marked as selected and
                            // scrolled into view once it is mounted. scrollIntoViewIfNeeded is not
                            // a standard DOM method, so if the call throws, the code falls back to
                            // scrollIntoView.
                            if (e.Equals(node.UID))
                            {
                                card.Class("email-in-thread-selected");

                                DomObserver.WhenMounted(card.Render(), () =>
                                {
                                    try
                                    {
                                        card.Render().scrollIntoViewIfNeeded();
                                    }
                                    catch
                                    {
                                        card.Render().scrollIntoView();
                                    }
                                });
                            }

                            // Clicking an entry closes the preview for the email being viewed and
                            // opens a preview for the clicked email.
                            card.OnClick(() =>
                            {
                                NodePreview.CloseAny(node.UID);
                                NodePreview.For(emailThreadNode);
                            });

                            return card;
                        })))), "");
                }
                else
                {
                    content.Close();
                }
            }).FireAndForget();

            // The five neighbor queries run in parallel; each GetQueryThatReturnsUIDs returns a
            // function that is called at once. The first four follow the sent-by, sent-to, CC and
            // BCC links to contact or email-address nodes. The last follows _Owns links to file
            // entries, which are the attachments.
            var (fromUIDs, toUIDs, ccUIDs, bccUIDs, attUIDs) = await Tesserae.TaskExtensions.WhenAll(
                NeighborsLinks.GetQueryThatReturnsUIDs(node.UID, new[] { "_Contact", "_EmailAddress" }, "_EmailSentBy")(),
                NeighborsLinks.GetQueryThatReturnsUIDs(node.UID, new[] { "_Contact", "_EmailAddress" }, "_EmailSentTo")(),
                NeighborsLinks.GetQueryThatReturnsUIDs(node.UID, new[] { "_Contact", "_EmailAddress" }, "_EmailSentCC")(),
                NeighborsLinks.GetQueryThatReturnsUIDs(node.UID, new[] { "_Contact", "_EmailAddress" }, "_EmailSentBCC")(),
                NeighborsLinks.GetQueryThatReturnsUIDs(node.UID, new[] { "_FileEntry" }, "_Owns")());

            var viewStack = VStack();

            // Auto-mark-as-read only applies in the desktop app and only for an email that is
            // unread. The stopwatch starts when the view is built. If the view is removed after
            // being mounted and more than 3 seconds have passed, MarkRead runs with
            // isAutoMarkAsRead true. For example, closing the view after 2 seconds changes
            // nothing, while closing it after 5 seconds marks the email read.
            if (App.IsDesktopApp & unreadStatus)
            {
                var viewingTimer = Stopwatch.StartNew();

                DomObserver.WhenMounted(viewStack.Render(), () =>
                {
                    DomObserver.WhenRemoved(viewStack.Render(), () =>
                    {
                        if (viewingTimer.Elapsed.TotalSeconds > 3)
                            MarkRead(node, true).FireAndForget();
                    });
                });
            }

            var actionButtons = HStack()
                .WS()
                .AlignItemsCenter()
                .JustifyContent(ItemJustify.Center);

            // The node's Source string decides the features. Reply, Reply All and Forward appear
            // only when the result includes SendMail; each button spins while its desktop call
            // runs.
            var supportedTaskTypes = IsSupportedTaskType(node.GetString("Source"));

            if (supportedTaskTypes.HasFlag(EmailFeatures.SendMail))
            {
                actionButtons.Add(
                    Button(t("Reply"))
                    .SetIcon($"{UIcons.ArrowTurnDownLeft} ff-flip-vertical", "var(--tss-primary-background-color)", false)
                    .OnClickSpinWhile(() => OpenReply(node)));

                actionButtons.Add(
                    Button(t("Reply All"))
                    .SetIcon(UIcons.ReplyAll, "var(--tss-primary-background-color)", TextSize.Small, UIconsWeight.Regular, false)
                    .OnClickSpinWhile(() => OpenReplyAll(node)));

                actionButtons.Add(
                    Button(t("Forward"))
                    .SetIcon($"{UIcons.ArrowTurnDownRight} ff-flip-vertical", "var(--tss-primary-background-color)", false)
                    .OnClickSpinWhile(() => OpenForwardEmail(node)));
            }

            // The header rows come first, then the split view, then the row of action buttons.
            return viewStack.Children(MakeHeader(fromUIDs, toUIDs, ccUIDs, bccUIDs, attUIDs, node.Timestamp).Append(content).Append(actionButtons));
        }

        /// <summary>
        /// Yields one row for each non-empty list, in the fixed order From, To, CC, BCC,
        /// Attachments. Only the first row yielded also carries the spacer and the timestamp. If
        /// every list is empty, a single row with just the timestamp is yielded. For example, with
        /// no From but two To contacts and one CC contact, the To row holds the timestamp and the
        /// CC row is a plain label. Because this is an iterator, nothing runs until Children
        /// enumerates it.
        /// </summary>
        static IEnumerable<IComponent> MakeHeader(ReadOnlyArray<UID128> fromUIDs, ReadOnlyArray<UID128> toUIDs, ReadOnlyArray<UID128> ccUIDs, ReadOnlyArray<UID128> bccUIDs, ReadOnlyArray<UID128> attUIDs, DateTimeOffset timestamp)
        {
            var timestampLabel = TextBlock(timestamp.Humanize()).AlignCenter().Class("rendered-search-result-subtitle").PR(12.px());
            var timestampAdded = false;
            // A margin-left of auto pushes the timestamp that follows to the right end of the row.
            var timestampLabelRowOnlyIfAlone = Raw().MarginLeft(UnitSize.Auto());

            if (fromUIDs.Any())
            {
                var fromLabel = Label(t("From:")).Inline().AutoWidth(1, true).SetContent(ContactLabels(fromUIDs));

                if (timestampAdded)
                    yield return fromLabel;
                else
                    yield return HStack().WS().Children(fromLabel, timestampLabelRowOnlyIfAlone, timestampLabel);

                timestampAdded = true;
            }

            if (toUIDs.Any())
            {
                var toLabel = Label(t("To:")).Inline().AutoWidth(1, true).SetContent(ContactLabels(toUIDs));

                if (timestampAdded)
                    yield return toLabel;
                else
                    yield return HStack().WS().Children(toLabel, timestampLabelRowOnlyIfAlone, timestampLabel);

                timestampAdded = true;
            }

            if (ccUIDs.Any())
            {
                var ccLabel = Label(t("CC:")).Inline().AutoWidth(1, true).SetContent(ContactLabels(ccUIDs));

                if (timestampAdded)
                    yield return ccLabel;
                else
                    yield return HStack().WS().Children(ccLabel, timestampLabelRowOnlyIfAlone, timestampLabel);

                timestampAdded = true;
            }

            if (bccUIDs.Any())
            {
                var bccLabel = Label(t("BCC:")).Inline().AutoWidth(1, true).SetContent(ContactLabels(bccUIDs));

                if (timestampAdded)
                    yield return bccLabel;
                else
                    yield return HStack().WS().Children(bccLabel, timestampLabelRowOnlyIfAlone, timestampLabel);

                timestampAdded = true;
            }

            if (attUIDs.Any())
            {
                // The attachment UIDs are already known, so they are wrapped in a completed task
                // for NeighborsLinks.
                var attanchmentLabel = Label(t("Attachments:")).Inline().AutoWidth(1, true).SetContent(Mosaik.UI.NeighborsLinks(() => Task.FromResult(attUIDs)));

                if (timestampAdded)
                    yield return attanchmentLabel;
                else
                    yield return HStack().WS().Children(attanchmentLabel, timestampLabelRowOnlyIfAlone, timestampLabel);

                timestampAdded = true;
            }

            if (!timestampAdded)
            {
                yield return HStack().WS().Children(timestampLabelRowOnlyIfAlone, timestampLabel);
            }
        }

        /// <summary>
        /// Deferred. One query starts at all the given UIDs, and each returned node is mapped to
        /// ContactData and rendered as a small contact. Metadata is null when the node has no such
        /// property. Clicking a contact navigates to that node's route with return-to=people.
        /// </summary>
        static IComponent ContactLabels(ReadOnlyArray<UID128> contactUIDs)
        {
            return Defer(async () =>
            {
                var results = await API.Query.StartAt(contactUIDs).GetAsync(false);

                return HStack().Children(results.Nodes.Select(contactNode =>
                {
                    var data = new ContactData
                    {
                        UID = contactNode.UID,
                        Email = contactNode.GetString("Email"),
                        FirstName = contactNode.GetString("FirstName"),
                        LastName = contactNode.GetString("LastName"),
                        CanonicalName = contactNode.GetString("CanonicalName"),
                        DisplayName = contactNode.GetString("DisplayName"),
                        Metadata = contactNode.HasOwnProperty("Metadata") ? contactNode["Metadata"].As<Dictionary<string, string>>() : null
                    };

                    return ContactsView.RenderContactSmall(data, uid => Router.Navigate(Mosaik.DefaultRoutes.Node(uid) + "?return-to=people"));
                }));
            });
        }

        static readonly Regex RE_AddToken = new Regex(@"\/api\/blob\/get\/[0-9a-zA-Z]{22}");

        /// <summary>
        /// Maps a source name to a feature set using case-sensitive substring checks, so source
        /// must not be null. Order matters: "Outlook" is tested first, so a source containing both
        /// "Outlook" and "Gmail" gets an Outlook set. For example, "Outlook Desktop" gives
        /// MarkRead, Delete and SendMail, with no Archive or Move. A generic "Email" source has no
        /// SendMail, so it shows no reply buttons.
        /// </summary>
        internal static EmailFeatures IsSupportedTaskType(string source)
        {
            if (source.Contains("Outlook"))
            {
                if (source.Contains("Outlook Desktop"))
                {
                    return
                        EmailFeatures.MarkRead |
                        EmailFeatures.Delete |
                        EmailFeatures.SendMail;
                }
                else
                {
                    return
                        EmailFeatures.MarkRead |
                        EmailFeatures.Delete |
                        EmailFeatures.Archive |
                        EmailFeatures.SendMail |
                        EmailFeatures.Move;
                }
            }
            else
                if (source.Contains("Gmail"))
            {
                return
                    EmailFeatures.MarkRead |
                    EmailFeatures.Delete |
                    EmailFeatures.Archive |
                    EmailFeatures.SendMail |
                    EmailFeatures.Move;
            }
            else
                if (source.Contains("Email"))
            {
                return
                    EmailFeatures.MarkRead |
                    EmailFeatures.Delete |
                    EmailFeatures.Move;
            }

            // non-deletes, non-read
            return 0;
        }

        /// <summary>
        /// Each feature is a separate bit (1, 16, 256, 4096, 65536), so features combine with | and
        /// are tested with HasFlag. For example, the Outlook Desktop set is 1 | 16 | 4096 = 4113.
        /// </summary>
        [Flags]
        internal enum EmailFeatures
        {
            MarkRead = 1 << 0,
            Delete = 1 << 4,
            Archive = 1 << 8,
            SendMail = 1 << 12,
            Move = 1 << 16,
        }

        /// <summary>
        /// Each of these three helpers passes the action and the node UID to the desktop API. Only
        /// Reply also passes extraParameters.
        /// </summary>
        internal static async Task OpenForwardEmail(Node node)
        {
            await API.Desktop.OpenReplyOrForwardEmail(EmailAction.Forward, node.UID);
        }

        internal static async Task OpenReply(Node node, string extraParameters = null)
        {
            await API.Desktop.OpenReplyOrForwardEmail(EmailAction.Reply, node.UID, extraParameters);
        }

        internal static async Task OpenReplyAll(Node node)
        {
            await API.Desktop.OpenReplyOrForwardEmail(EmailAction.ReplyAll, node.UID);
        }

        /// <summary>
        /// The open preview is faded at once, before the API call. On success, the preview, any
        /// live search hit and any autocomplete item for this UID are collapsed. A toast appears
        /// only if none of them was removed. On failure, the preview is shown again, a warning
        /// toast appears and the exception is rethrown, so the returned task faults.
        /// </summary>
        internal static async Task ArchiveEmail(Node node)
        {
            if (NodePreview.TryGetOpenFor(node.UID, out var modal))
            {
                modal.LightFade();
            }

            try
            {
                await Desktop.ArchiveEmail(node.UID);

                bool showToast = true;

                if (modal != null)
                {
                    modal.FadeThenCollapse().Hide();
                    showToast = false;
                }

                // The global dictionaries hold references that are dereferenced here. An entry
                // whose target is gone yields null and is skipped.
                if (SearchRenderer.GlobalRenderedHits.TryGetValue(node.UID, out var renderedHitRef) &&
                   renderedHitRef.Deref() is var renderedHit &&
                   renderedHit != null)
                {
                    // This call passes whether a preview was also open for this email.
                    renderedHit.FadeThenCollapseAnimated(modal != null);
                    showToast = false;
                }

                if (SearchBoxComponent.GlobalRenderedAutocompleteItems.TryGetValue(node.UID, out var autocompleteItemRef) &&
                    autocompleteItemRef.Deref() is var autocompleteItem &&
                    autocompleteItem != null)
                {
                    autocompleteItem.FadeThenCollapseAnimated();
                    showToast = false;
                }

                if (showToast)
                    Tesserae.UI.Toast().Success(t("Email archived"));
            }
            catch
            {
                if (modal != null)
                {
                    modal.Show();
                    Tesserae.IComponentExtensions.Show(modal);
                }

                Tesserae.UI.Toast().Warning(t("Sorry, that didn't work!"));

                throw;
            }
        }

        /// <summary>
        /// Uses the same fade, collapse, toast and restore-on-failure sequence as ArchiveEmail, but
        /// calls the delete endpoint.
        /// </summary>
        internal static async Task DeleteEmail(Node node)
        {
            if (NodePreview.TryGetOpenFor(node.UID, out var modal))
            {
                modal.LightFade();
            }

            try
            {
                await Desktop.DeleteEmail(node.UID);

                bool showToast = true;

                if (modal != null)
                {
                    modal.FadeThenCollapse().Hide();
                    showToast = false;
                }

                if (SearchRenderer.GlobalRenderedHits.TryGetValue(node.UID, out var renderedHitRef) &&
                   renderedHitRef.Deref() is var renderedHit &&
                   renderedHit != null)
                {
                    renderedHit.FadeThenCollapseAnimated(modal != null);
                    showToast = false;
                }

                if (SearchBoxComponent.GlobalRenderedAutocompleteItems.TryGetValue(node.UID, out var autocompleteItemRef) &&
                autocompleteItemRef.Deref() is var autocompleteItem &&
                autocompleteItem != null)
                {
                    autocompleteItem.FadeThenCollapseAnimated();
                    showToast = false;
                }

                if (showToast)
                    Tesserae.UI.Toast().Success(t("Email deleted"));
            }
            catch
            {
                if (modal != null)
                {
                    modal.Show();
                    Tesserae.IComponentExtensions.Show(modal);
                }

                Tesserae.UI.Toast().Warning(t("Sorry, that didn't work!"));

                throw;
            }
        }

        /// <summary>
        /// Uses the same sequence with the target folder UID, but does not touch autocomplete
        /// items. The success toast includes the folder name.
        /// </summary>
        internal static async Task MoveEmail(Node node, UID128 newFolder, string newFolderName)
        {
            if (NodePreview.TryGetOpenFor(node.UID, out var modal))
            {
                modal.LightFade();
            }

            try
            {
                await Desktop.MoveEmail(node.UID, newFolder);

                bool showToast = true;

                if (modal != null)
                {
                    modal.FadeThenCollapse().Hide();
                    showToast = false;
                }

                if (SearchRenderer.GlobalRenderedHits.TryGetValue(node.UID, out var renderedHitRef) &&
                   renderedHitRef.Deref() is var renderedHit &&
                   renderedHit != null)
                {
                    renderedHit.FadeThenCollapseAnimated(modal != null);
                    showToast = false;
                }

                if (showToast)
                    Tesserae.UI.Toast().Success(t($"Email move to {newFolderName}"));
            }
            catch
            {
                if (modal != null)
                {
                    modal.Show();
                    Tesserae.IComponentExtensions.Show(modal);
                }

                Tesserae.UI.Toast().Warning(t("Sorry, that didn't work!"));

                throw;
            }
        }

        /// <summary>
        /// The search hit and autocomplete item are redrawn only after the desktop call succeeds;
        /// if it throws, the exception propagates and nothing is redrawn. Each redraw fetches the
        /// node again, and a search hit is rebuilt with an empty highlight list. isAutoMarkAsRead
        /// is true when the viewing timer in CreateFullContentAsync triggers the call.
        /// </summary>
        internal static async Task MarkRead(Node node, bool isAutoMarkAsRead)
        {
            try
            {
                await Desktop.MarkReadEmail(node.UID, isAutoMarkAsRead);
            }
            catch
            {
                throw;
            }

            if (SearchRenderer.GlobalRenderedHits.TryGetValue(node.UID, out var existingHitRef) &&
                existingHitRef.Deref() is var existingHit &&
                existingHit != null)
            {
                var changedNode = await Nodes.GetAsync(node.UID);

                existingHit.RedrawFrom(new SearchHit { Node = changedNode, Highlights = Array.Empty<TextAndUID>() }, true);
            }
            if (SearchBoxComponent.GlobalRenderedAutocompleteItems.TryGetValue(node.UID, out var autocompleteItemRef) &&
                autocompleteItemRef.Deref() is var autocompleteItem &&
                autocompleteItem != null)
            {
                var changedNode = await Nodes.GetAsync(node.UID);
                autocompleteItem.RedrawFrom(changedNode);
            }
        }

        /// <summary>
        /// Mirrors MarkRead, but calls the mark-unread endpoint and passes no auto flag.
        /// </summary>
        internal static async Task MarkUnread(Node node)
        {
            try
            {
                await Desktop.MarkUnreadEmail(node.UID);
            }
            catch
            {
                throw;
            }

            if (SearchRenderer.GlobalRenderedHits.TryGetValue(node.UID, out var existingHitRef) &&
                existingHitRef.Deref() is var existingHit &&
                existingHit != null)
            {
                var changedNode = await Nodes.GetAsync(node.UID);

                existingHit.RedrawFrom(new SearchHit { Node = changedNode, Highlights = Array.Empty<TextAndUID>() }, true);
            }
            if (SearchBoxComponent.GlobalRenderedAutocompleteItems.TryGetValue(node.UID, out var autocompleteItemRef) &&
                autocompleteItemRef.Deref() is var autocompleteItem &&
                autocompleteItem != null)
            {
                var changedNode = await Nodes.GetAsync(node.UID);
                autocompleteItem.RedrawFrom(changedNode);
            }
        }

        /// <summary>
        /// For an indexed node, a deferred request fetches the email content with length 200. The
        /// returned Document is rendered into a div that wraps at three lines, and the div's
        /// data-value holds the document's raw value. Any failure in that request or render leaves
        /// an empty span instead. A node that is not indexed gets a static blocked warning or a
        /// not-yet-indexed notice.
        /// </summary>
        public static IComponent CreateCompactView(Node node, bool unread)
        {
            if (node.GetBool("Indexed"))
            {
                return Defer(async () =>
                {
                    H5.Core.dom.HTMLElement bodyDiv;

                    try
                    {
                        var rawArgs = await REQ.New("files", "email", node.UID, "content")
                          .WithParameter("length", "200")
                          .WithObjectLiteralResponse()
                          .GetAsync<Node>();

                        var document = rawArgs.UnsafeGetAs<Document>("Document");

                        bodyDiv = Tesserae.UI.Div(_("file-email-body three-line-wrap"));

                        bodyDiv.appendChild(DocumentHelper.FastEmailRender(document));

                        bodyDiv.setAttribute("data-value", document.Value);

                    }
                    catch
                    {
                        bodyDiv = Tesserae.UI.SPAN();
                    }

                    // The read-email class is toggled on whichever element was produced, including
                    // the empty fallback span.
                    if (unread)
                    {
                        bodyDiv.classList.remove("read-email");
                    }
                    else
                    {
                        bodyDiv.classList.add("read-email");
                    }

                    return Tesserae.UI.Raw(bodyDiv);
                });
            }
            else
            {
                if (node.GetBool("Blocked"))
                {
                    return Tesserae.UI.
                    Raw(Tesserae.UI.Div(_("pt-2 small text-warning"), Tesserae.UI.I(_("fal fa-exclamation-circle text-warning pr-2")), Tesserae.UI.Span(_(null, null, null, null, null, null, t("Invalid file content")))));
                }
                else
                {
                    return Tesserae.UI.
                    Raw(Tesserae.UI.Div(_("pt-2 small text-muted"), Tesserae.UI.I(_("fal fa-exclamation-circle text-info pr-2")), Tesserae.UI.Span(_(null, null, null, null, null, null, t("File not indexed yet")))));
                }
            }
        }
    }

}
