/*
 * Renders file-entry nodes as cards, headers, labels and icons. The kind of file is taken from its
 * MIME type (or its name) and picks the compact body, the full preview body and the header click
 * action. Full previews go through GetFullBodyContent, which puts the file body in a first
 * "Content" tab and adds any further tabs from the cached custom renderer definition. On the
 * desktop app with quick-look preferred, a progress modal starts server-side live PDF generation.
 * Websocket messages then either resolve a waiting preview or open one with a "live-pdf-preview"
 * parameter, which GetFullBodyFileContent reads back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using H5;
using Mosaik.Components.NodeRendering;
using Mosaik.FrontEnd.Desktop;
using Mosaik.Helpers;
using Mosaik.Schema;
using Newtonsoft.Json;
using Tesserae;
using TNT;
using UID;
using static H5.Core.dom;
using static Mosaik.FrontEnd.Desktop.ElectronBridge;

namespace Mosaik.Components.Nodes
{
    using NeighborsLinks = Mosaik.Components.NodeRendering.NeighborsLinks;
    using UI = Tesserae.UI;

    public sealed class _FileEntryRenderer : INodeRenderer, INodeStyle, INodeCustomStyle
    {
        /// <summary>
        /// Key looked up first in the preview Parameters and then in the route query string by
        /// GetPageNumber; it is also written by thumbnail clicks to open a preview at a given page.
        /// </summary>
        public const string PageNumberOptionName = "PageNumber";

        /// <summary>
        /// Title that the first tab of a valid custom definition must carry; Validate, GetEmpty and
        /// ShouldAllowEdit all depend on this same value.
        /// </summary>
        private const string ContentTabName = "Content";
        private readonly bool _showHeader;
        private readonly bool _showFooter;
        private readonly bool _enableHotkeys;
        private readonly bool _showDownloadOnPdf;

        /// <summary>
        /// Process-wide cache of the validated custom definition, filled lazily by
        /// GetCustomRenderer and cleared by ResetDefinition.
        /// </summary>
        private static NodeRendererDefinition _fileNodeRenderer;

        public _FileEntryRenderer() : this(true, true, true)
        {
        }

        public _FileEntryRenderer(bool showHeader, bool showFooter, bool enableHotkeys)
        {
            _showHeader = showHeader;
            _showFooter = showFooter;
            // The PDF viewer's own download button is enabled only when the footer is hidden, so a
            // renderer built without a footer still offers a download.
            this._showDownloadOnPdf = !showFooter;
            _enableHotkeys = enableHotkeys;
        }

        public string NodeType => "_FileEntry";
        public string DisplayName => T.t("File");
        public string LabelField => "OriginalName";
        public string Color => "var(--tss-default-foreground-color)";
        public string Icon => "file-alt";

        /// <summary>
        /// Starts at -1 and is updated by the PDF viewer callbacks passed in GetFullBodyFileContent
        /// whenever the shown page changes.
        /// </summary>
        internal SettableObservable<int> PageNumber { get; private set; } = new SettableObservable<int>(-1);

        public string GetColor(Node node) => FileExtensions.GetFileIconColor(FileExtensions.MimeTypeToFileType(node.GetString("ContentType")));

        public string GetIcon(Node node) => FileExtensions.GetFileIcon(FileExtensions.MimeTypeToFileType(node.GetString("ContentType")));

        public string GetDisplayName(Node node) => FileExtensions.MimeTypeToFileType(node.GetString("ContentType")).ToString();

        /// <summary>
        /// The base name comes from the configured label transformer if one is set, or else from
        /// the OriginalName label with an .eml/.msg suffix removed. Metadata can then replace it. A
        /// non-empty Title differing from the name yields "Title (name)", for example "Q3 Plan
        /// (plan.docx)". PowerPoint files skip the title. Email files without a Title use their
        /// Subject, or a "(No Subject)" text when it is empty. Any exception while reading metadata
        /// is swallowed and the base name is returned.
        /// </summary>
        public string GetLabel(Node node)
        {
            var fileName = (Mosaik.App.Settings.Files.FileLabelTransformer != null ? Mosaik.App.Settings.Files.FileLabelTransformer(node.As<FileInfo>()) : CleanExtension(Labels.Get(node, LabelField)));

            if (node.UnsafeTryGetAs<object>("Metadata", out var metadata))
            {
                try
                {
                    var fileType = FileExtensions.MimeTypeToFileType(node.GetString("ContentType"));
                    // An email whose metadata has a Title property takes this branch, so its
                    // Subject is not used.
                    if (metadata.HasOwnProperty("Title") && fileType is not FilesType.PowerPoint)
                    {
                        string title = H5.Script.Get(metadata, "Title").As<string>();
                        if (!string.IsNullOrEmpty(title) && title != fileName)
                        {
                            return title + " (" + fileName + ")";
                        }
                    }
                    else if (fileType is FilesType.Email)
                    {
                        string title = null;
                        if (metadata.HasOwnProperty("Subject"))
                        {
                            title = H5.Script.Get(metadata, "Subject").As<string>();
                        }
                        if (!string.IsNullOrEmpty(title))
                        {
                            return title;
                        }
                        else
                        {
                            return T.t("(No Subject)");
                        }
                    }
                }
                catch { }
            }

            return fileName;
        }

        /// <summary>
        /// Only the exact lowercase suffixes are removed, 4 characters each, so "note.eml" becomes
        /// "note" while "note.EML" stays unchanged.
        /// </summary>
        private string CleanExtension(string fileName)
        {
            if (fileName.EndsWith(".eml"))
                return fileName.Substring(0, fileName.Length - 4);
            else if (fileName.EndsWith(".msg"))
                return fileName.Substring(0, fileName.Length - 4);
            else
                return fileName;
        }

        /// <summary>
        /// Uses the same header as the full preview, plus a compact body chosen by file type, with
        /// the custom definition's footer links appended below it.
        /// </summary>
        public CardContent CompactView(Node node)
        {
            bool unreadStatus = node.GetBool("Unread");
            var custom = GetCustomRenderer();

            var card = Mosaik.UI.CardContent(
                CreateHeader(node, unreadStatus),
                GetCompactBodyContent(node, unreadStatus, custom)
            );

            return card;
        }

        /// <summary>
        /// Forwards with no initial search query, so the PDF viewer opens without searching.
        /// </summary>
        public Task<CardContent> PreviewAsync(Node node, Parameters state) => PreviewAsync(node, state, null);

        /// <summary>The preview with no route state, the viewer searching for initialSearchTerms once open.</summary>
        public Task<CardContent> PreviewAsync(Node node, string initialSearchTerms) => PreviewAsync(node, null, initialSearchTerms);

        /// <summary>
        /// Drafts are detected by Metadata.IsDraft being the string "True". They are handed to the
        /// desktop draft editor and produce a null card, which callers must handle. For any other
        /// node the body is deferred, so file info download and possible live preview generation
        /// start only when the card renders.
        /// </summary>
        public async Task<CardContent> PreviewAsync(Node node, Parameters state, string initialSearchQuery)
        {
            // The metadata value is compared as a string, so a boolean true stored there does not
            // count as a draft.
            var isDraft = node.HasOwnProperty("Metadata") && node["Metadata"].HasOwnProperty("IsDraft") && node["Metadata"].As<System.Collections.Generic.IDictionary<string, object>>()["IsDraft"].As<string>() == "True";
            if (isDraft)
            {
                await API.Desktop.OpenEmailDraft(node.UID);
                return null;
            }
            else
            {
                bool unreadStatus = node.GetBool("Unread");
                var custom = GetCustomRenderer();

                var card = Mosaik.UI.CardContent(
                    CreateHeader(node, unreadStatus),
                    Tesserae.UI.Defer(() => GetFullBodyContent(node, state, initialSearchQuery, custom, unreadStatus)).S().Grow()
                ).PreviewHeight(98.vh()).PreviewWidth(80.vw());
                return card;
            }
        }

        public async Task<IComponent> ViewAsync(Node node, Parameters state)
        {
            var card = await PreviewAsync(node, state);
            // Drafts open in the desktop draft editor and return no card, so an empty view is shown.
            if (card is null) return UI.Empty();
            // The card's parts are merged into a single component and styled as a node card for
            // the full view.
            return card.Merge().S<NodeCard>();
        }

        /// <summary>
        /// Returns null when headers are disabled. Otherwise the branches are checked in order.
        /// With a Url, an email or PDF that is not flagged External gets a header with no click
        /// action, and anything else opens through openWithPreview(openUrlFile). Calendar files and
        /// sources supporting email delete or mark-read get a subject/sender title. Desktop files
        /// whose Source starts with "Computer" (except videos) open locally through the preview
        /// flow. Everything else gets a plain header.
        /// </summary>
        private Header CreateHeader(Node node, bool unread)
        {
            if (!_showHeader)
                return null;

            var fileType = FileExtensions.MimeTypeToFileType(node.GetString("ContentType"));

            // Tries three ways in order. First, on Windows or macOS desktop with office apps
            // preferred, an installed matching desktop app opens documents, presentations and
            // spreadsheets whose source allows it. Second, with quick-look preferred, an in-app
            // preview opens for the listed viewable types when none is already open for this node.
            // Otherwise the file's Url opens in a new window, which also happens when a preview
            // for the node is already open.
            async Task openUrlFile()
            {
                if (node.TryGetSource(out var source))
                {
                    if (App.IsDesktopApp && App.InterfaceSettings.PreferOfficeDesktopApps && (ElectronBridge.OS == Mosaik.FrontEnd.Desktop.OS.Windows || ElectronBridge.OS == Mosaik.FrontEnd.Desktop.OS.MacOS))
                    {
                        if (fileType == FilesType.Document && App.InterfaceSettings.HasWord && Header.CanBeOpenedOnOfficeDesktop(source))
                        {
                            await Helpers.Files.OpenInOfficeDesktopApp(node.UID);
                            return;
                        }
                        if (fileType == FilesType.PowerPoint && App.InterfaceSettings.HasPowerPoint && Header.CanBeOpenedOnOfficeDesktop(source))
                        {
                            await Helpers.Files.OpenInOfficeDesktopApp(node.UID);
                            return;
                        }
                        if (fileType == FilesType.Spreadsheet && App.InterfaceSettings.HasExcel && Header.CanBeOpenedOnOfficeDesktop(source))
                        {
                            await Helpers.Files.OpenInOfficeDesktopApp(node.UID);
                            return;
                        }
                    }
                }

                if (App.InterfaceSettings.PreferQuickLook)
                {
                    switch (FileExtensions.MimeTypeToFileType(node.GetString("ContentType")))
                    {
                        case FilesType.PDF:
                        case FilesType.Image:
                        case FilesType.Text:
                        case FilesType.Video:
                        case FilesType.Markdown:
                        case FilesType.Json:
                            if (!NodePreview.TryGetOpenFor(node.UID, out _))
                            {
                                NodePreview.For(node);
                                return;
                            }
                            break;
                    }
                }

                ElectronBridge.OpenNewWindow(node.GetString("Url"), true);
            }

            // When the desktop app prefers quick-look, the generating-preview modal is shown and a
            // live PDF is requested. If the request succeeds, the method returns with the modal
            // still open, and the websocket handlers in CreateGeneratingPreview later hide it and
            // open the result. CSV/TSV files or a refused request hide the modal and fall back to
            // realOpenCall, which is also the only path outside quick-look on desktop.
            async Task openWithPreview(Func<Task> realOpenCall)
            {
                if (App.IsDesktopApp && App.InterfaceSettings.PreferQuickLook)
                {
                    var modal = CreateGeneratingPreview(node, realOpenCall);
                    modal.Show();

                    // A 16 ms pause comes between showing the modal and the text-type check and
                    // server request that follow.
                    await Task.Delay(16);

                    bool canGeneratePreview = !CanRenderAsTextFile(node.GetString("ContentType"));
                    if (canGeneratePreview)
                    {
                        canGeneratePreview = await API.Files.TryTriggerLivePdfPreviewGeneration(node.UID);
                    }

                    if (canGeneratePreview)
                    {
                        return;
                    }

                    modal.Hide();
                }

                await realOpenCall();
            }

            if (!string.IsNullOrWhiteSpace(node.GetString("Url")))
            {
                // External counts only when the metadata field equals "true" ignoring case. Such
                // files, and non-email, non-PDF files, take the clickable branch below.
                if (!(node.UnsafeTryGetAs<ExternalMetadata>("Metadata", out var socialEmailSourceInfo) && !string.IsNullOrEmpty(socialEmailSourceInfo.External) && string.Equals(socialEmailSourceInfo.External, "true", StringComparison.OrdinalIgnoreCase))
                    && (fileType is FilesType.Email || fileType is FilesType.PDF))
                {
                    var header = Mosaik.UI.Header(this, node, customTitle: fileType is FilesType.Email ? CreateEmailTitle(node) : null);

                    if (fileType is FilesType.Email)
                    {
                        // The read and unread title classes are swapped together so the title
                        // never carries both after a status change.
                        if (unread)
                        {
                            header.Title?.Class("unread-email-title");
                            header.Title?.RemoveClass("read-email-title");
                        }
                        else
                        {
                            header.Title?.RemoveClass("unread-email-title");
                            header.Title?.Class("read-email-title");
                        }
                    }
                    return header;
                }
                else
                {
                    // The click runs through Task.Run and FireAndForget, so failures in opening
                    // are not awaited by the header.
                    return Mosaik.UI.Header(this, node, onClick: () => Task.Run(() => openWithPreview(openUrlFile)).FireAndForget());
                }
            }
            else if (fileType is FilesType.Calendar)
            {
                return Mosaik.UI.Header(this, node, customTitle: CreateCalendarEventTitle(node));
            }
            else if (fileType is FilesType.Email)
            {
                if (node.TryGetSource(out var originalSource))
                {
                    // The source's supported features decide the title. Only sources that can
                    // delete or mark emails read get the subject/sender title and read-state
                    // classes, and other emails get a default header.
                    var features = Views.FileEntryRendererForEmail.IsSupportedTaskType(originalSource);

                    if (features.HasFlag(Views.FileEntryRendererForEmail.EmailFeatures.Delete) || features.HasFlag(Views.FileEntryRendererForEmail.EmailFeatures.MarkRead))
                    {
                        var header = Mosaik.UI.Header(this, node, customTitle: CreateEmailTitle(node));

                        if (unread)
                        {
                            header.Title?.Class("unread-email-title");
                            header.Title?.RemoveClass("read-email-title");
                        }
                        else
                        {
                            header.Title?.RemoveClass("unread-email-title");
                            header.Title?.Class("read-email-title");
                        }
                        return header;
                    }
                }
                return Mosaik.UI.Header(this, node);
            }
            else if (App.IsDesktopApp && node.GetString("Source").StartsWith("Computer") && fileType != FilesType.Video)
            {
                return Mosaik.UI.Header(this, node, onClick: () => Task.Run(() => openWithPreview(() => Helpers.Files.OpenOrNavigateToFile(node.UID, false, App.InterfaceSettings.PreferQuickLook))).FireAndForget());
            }
            else
            {
                return Mosaik.UI.Header(this, node);
            }
        }

        /// <summary>
        /// Builds the modal and registers websocket handlers for status and completion. It does not
        /// start generation; callers trigger that after showing it. When livePdfPreviewPath is
        /// given, a finished message resolves it with the preview path instead of opening a new
        /// preview, which lets GetFullBodyFileContent await the result inline.
        /// </summary>
        private ProgressModal CreateGeneratingPreview(Node node, Func<Task> realOpenCall, TaskCompletionSource<string> livePdfPreviewPath = null)
        {
            var title = UI.TextBlock(T.t("Preparing preview, please wait..."));

            var progressModal = UI.ProgressModal()
                .Title(title)
                .ProgressIndeterminated();

            // Opening directly hides the modal, opens the file and only then cancels the
            // server-side generation, awaiting both calls.
            var openDirectlyButton = UI.Button(T.t("Open directly"))
                .SetIcon(Tesserae.UIcons.Eye)
                .Primary()
                .OnClickSpinWhile(async () =>
                {
                    progressModal.Hide();
                    await realOpenCall();
                    await API.Files.CancelLivePreviewGeneration(node.UID);
                });

            var cancel = UI.Button(T.t("Cancel"))
                .OnClick(() =>
                {
                    progressModal.Hide();
                    API.Files.CancelLivePreviewGeneration(node.UID).FireAndForget();
                });

            progressModal.Message(UI.VStack().PT(16).WS().Children(openDirectlyButton, cancel));

            // Both subscriptions are registered against the title text block.
            API.Websocket.Subscribe(title, SocketMsgType.PreviewGenerationStatusReport, (msg) =>
            {
                try
                {
                    // A status message is read as a 22-character id, one separator character, then
                    // a fraction. A fraction of 0.25 becomes 25 on the progress bar, and a message
                    // that fails to parse is only logged.
                    var id = new UID128(msg.Substring(0, 22));
                    var status = float.Parse(msg.Substring(23));
                    progressModal.Progress(status * 100);
                }
                catch (Exception)
                {
                    console.error("Failed to deserialize message status: " + msg);
                }
            });

            API.Websocket.Subscribe(title, SocketMsgType.PreviewGenerationFinished, (msg) =>
            {
                Task.Run(async () =>
                {
                    // Only messages whose id prefix matches this node are acted on. The text after
                    // the 22-character id and its separator is either a failure keyword or the
                    // preview path.
                    if (msg.StartsWith(node.UID))
                    {
                        string message = msg.Substring(23);

                        switch (message)
                        {
                            // On expiry or failure the title turns to an error text and the file
                            // opens directly. The 5 second delay keeps that text visible before
                            // the modal is hidden below.
                            case "EXPIRED":
                                title.Text = T.t("Authentication expired, opening the file directly...");
                                title.Danger();
                                await realOpenCall();
                                await Task.Delay(5000);
                                break;
                            case "FAIL":
                                title.Text = T.t("Error generating preview, opening the file directly...");
                                title.Danger();
                                await realOpenCall();
                                await Task.Delay(5000);
                                break;
                            default:
                                // The default case passes the path either to the awaiting
                                // TaskCompletionSource or into a new preview as
                                // "live-pdf-preview", which GetFullBodyFileContent checks before
                                // starting generation again.
                                if (livePdfPreviewPath != null)
                                    livePdfPreviewPath.SetResult(message);
                                else
                                    NodePreview.For(node, new Parameters().With("live-pdf-preview", message));
                                break;
                        }
                    }
                    progressModal.Hide();
                }).FireAndForget();
            });

            return progressModal;
        }

        /// <summary>
        /// The title starts as the metadata subject, a "(No Subject)" text, or the OriginalName
        /// label with line breaks turned to spaces. When the node has a From id, the sender's label
        /// is fetched asynchronously and the rendered element is rebuilt as sender, " - " and
        /// subject spans. The subject text is read back from the text block at that moment.
        /// </summary>
        public static IComponent CreateEmailTitle(Node node)
        {
            TextBlock title;

            if (node.UnsafeTryGetAs<EmailMetadata>("Metadata", out var metadata))
            {
                title = UI.TextBlock(string.IsNullOrWhiteSpace(metadata.Subject) ? T.t("(No Subject)") : metadata.Subject);
            }
            else
            {
                // A missing label becomes an empty string, so Replace never runs on null.
                title = UI.TextBlock((Helpers.Labels.Get(node, "OriginalName") ?? "").Replace("\n", " ").Replace("\r", " "));
            }

            if (node.UnsafeTryGetAs<UID128>("From", out var fromUid))
            {
                API.Aggregated.GetNodeLabel(fromUid, _ContactRenderer.LabelFieldStatic, (name) =>
                {
                    string subject = title.Text;
                    var rendered = title.Render();
                    rendered.textContent = "";
                    rendered.appendChild(UI.Span(UI._("email-sender", text: name)));
                    rendered.appendChild(UI.Span(UI._("email-space", text: " - ")));
                    rendered.appendChild(UI.Span(UI._("email-subject", text: subject)));
                }, true, false);
            }

            return title;
        }

        /// <summary>
        /// Works like CreateEmailTitle, except an empty or whitespace subject falls back to the
        /// OriginalName label instead of a "(No Subject)" text.
        /// </summary>
        public static IComponent CreateCalendarEventTitle(Node node)
        {
            TextBlock title;

            if (node.UnsafeTryGetAs<EmailMetadata>("Metadata", out var metadata) && !string.IsNullOrWhiteSpace(metadata.Subject))
            {
                title = UI.TextBlock(metadata.Subject);
            }
            else
            {
                title = UI.TextBlock((Helpers.Labels.Get(node, "OriginalName") ?? "").Replace("\n", " ").Replace("\r", " "));
            }

            if (node.UnsafeTryGetAs<UID128>("From", out var fromUid))
            {
                API.Aggregated.GetNodeLabel(fromUid, _ContactRenderer.LabelFieldStatic, (name) =>
                {
                    string subject = title.Text;
                    var rendered = title.Render();
                    rendered.textContent = "";
                    rendered.appendChild(UI.Span(UI._("email-sender", text: name)));
                    rendered.appendChild(UI.Span(UI._("email-space", text: " - ")));
                    rendered.appendChild(UI.Span(UI._("email-subject", text: subject)));
                }, true, false);
            }

            return title;
        }

        /// <summary>
        /// Emails and calendar entries share the email compact view. Video, PDF and all unlisted
        /// types get the thumbnail gallery with the matching flags, and JSON gets an empty body.
        /// Every result then passes through AppendCustom so the custom footer links are appended.
        /// </summary>
        private IComponent GetCompactBodyContent(Node node, bool unread, NodeRendererDefinition custom)
        {
            IComponent component;
            switch (FileExtensions.MimeTypeToFileType(node.GetString("ContentType")))
            {
                case FilesType.Email:
                    component = Views.FileEntryRendererForEmail.CreateCompactView(node, unread).Class("file-body");
                    break;
                case FilesType.Calendar:
                    component = Views.FileEntryRendererForEmail.CreateCompactView(node, unread).Class("file-body");
                    break;
                case FilesType.Image:
                    component = Views.FileEntryRendererForImage.CreateCompactView(node).Class("file-body");
                    break;
                case FilesType.Text:
                    component = Views.FileEntryRendererForText.CreateCompactView(node).Class("file-body");
                    break;
                case FilesType.Markdown:
                    component = Views.FileEntryRendererForMarkdown.CreateCompactView(node).Class("file-body");
                    break;
                case FilesType.Website:
                    component = Views.FileEntryRendererForHTML.CreateCompactView(node).Class("file-body");
                    break;
                case FilesType.Video:
                    component = GetThumbnailGallery(node, false, true);
                    break;
                case FilesType.PDF:
                    component = GetThumbnailGallery(node, true, false);
                    break;
                case FilesType.Json:
                    component = UI.Empty();
                    break;
                default:
                    component = GetThumbnailGallery(node, false, false);
                    break;
            }

            return AppendCustom(node, custom, component);
        }

        /// <summary>
        /// A footer row is added only when the custom definition has at least one footer entry;
        /// otherwise the component is returned as is. The footer classes are added through onAny,
        /// which is passed only to neighbor-link rendering, so the styling applies when that
        /// rendering invokes it. The whole stack is wrapped so hovering the footer marks the
        /// enclosing search result.
        /// </summary>
        private static IComponent AppendCustom(Node node, NodeRendererDefinition custom, IComponent component)
        {
            if (custom != null && custom.Footer != null && custom.Footer.Length > 0)
            {
                var everything = UI.VStack().S();
                var footer = UI.HStack().WS().NoWrap().OverflowHidden();

                void onAny()
                {
                    everything.Class("file-with-extra-footer");
                    footer.Class("file-footer");
                }

                return PreventClickOnFooterTriggeringCardClick(everything.Children(component.NoShrink(), footer.Children(custom.Footer.Where(c =>
                {
                    // On pages whose URL contains "folder", "email-archive" and "inboxes", the
                    // parent-folder link is dropped from the footer.
                    if (c is NeighborsLinks link && link.NeighborType == "_Folder" && link.EdgeType == "_ParentFolder" && window.location.href.Contains("folder") && window.location.href.Contains("email-archive") && window.location.href.Contains("inboxes"))
                    {
                        return false;
                    }
                    return true;
                }).Select(c =>
                {
                    if (c is NeighborsLinks neighborLink)
                    {
                        return neighborLink.Render(node, RenderingLocationOption.SeparateComponent, null, null, onAny);
                    }
                    else
                    {
                        return c.Render(node, RenderingLocationOption.SeparateComponent);
                    }
                }))));
            }
            else
                return component;
        }

        /// <summary>
        /// Hovering adds "search-hit-ignore-active" to the nearest ancestor marked
        /// "rendered-search-result", and leaving removes it. The ancestor is looked up on each
        /// event, so it works even if the element is attached after this call. When no such
        /// ancestor exists, nothing happens.
        /// </summary>
        internal static IComponent PreventClickOnFooterTriggeringCardClick(IComponent component)
        {
            var el = component.Render();
            el.onmouseenter += (e) =>
            {
                req(el)?.classList.add("search-hit-ignore-active");
            };
            el.onmouseleave += (e) =>
            {
                req(el)?.classList.remove("search-hit-ignore-active");
            };
            return component;
        }

        /// <summary>
        /// Every tab owns an absolutely positioned container inside one relative div, and its
        /// content is rendered lazily the first time it is navigated to. Switching tabs only
        /// changes opacity and pointer events, so rendered tabs keep their state. The first tab
        /// always shows the already built file body. The rest come from the custom definition's
        /// tabs after the first, which Validate guarantees to be the "Content" tab.
        /// </summary>
        private async Task<IComponent> GetFullBodyContent(Node node, Parameters state, string initialSearchQuery, NodeRendererDefinition custom, bool unreadStatus)
        {
            var fileBody = await GetFullBodyFileContent(node, state, initialSearchQuery, unreadStatus);

            List<FileEntryContentTab> tabs = new List<FileEntryContentTab>();

            HTMLDivElement container;
            Pivot pivot;

            var resultsContainer = UI.Div(UI._(styles: s => s.position = "relative"));
            container = resultsContainer;
            pivot = UI.Pivot().HideIfSingle();

            void addTab(FileEntryContentTab tab)
            {
                tabs.Add(tab);
                // The pivot itself renders an empty raw element for each tab; the real content
                // lives in the tab's own container appended below.
                pivot.Pivot(tab.ID, Mosaik.UI.PivotTitle(tab.Name), () => UI.Raw(), true);
                container.appendChild(tab.ContentContainer);
            }

            // The file body has already been awaited above, so this tab's render function returns
            // that finished component.
            IComponent getFileBody() => fileBody;

            var tabsContent = custom.ContentView as TabsContent;
            addTab(new FileEntryContentTab("content", T.t("File Content"), startHidden: false, getFileBody));

            foreach (var tabContent in tabsContent.Tabs.Skip(1)) // Skip first one as it is the content one that is automatically added
            {
                addTab(new FileEntryContentTab(tabContent.Title, tabContent.Title, startHidden: true,
                    () => tabContent.Content.Render(node, RenderingLocationOption.MainEditor)));
            }

            pivot.OnNavigate((a, e) =>
            {
                foreach (var c in tabs)
                {
                    if (e.TargetPivot == c.ID)
                    {
                        // A container with no child elements has never been rendered, so its
                        // content is built once here and reused on later visits.
                        if (c.ContentContainer.childElementCount == 0)
                        {
                            c.ContentContainer.appendChild(c.Render().Render());
                        }
                        c.ContentContainer.style.opacity = "";
                        c.ContentContainer.style.pointerEvents = "";
                        // Scrolling is turned on only when there are several tabs, so with the
                        // content tab alone the file viewer handles its own scrolling.
                        if (tabs.Count > 1)
                        {
                            c.ContentContainer.style.overflowY = "scroll";
                        }
                    }
                    else
                    {
                        c.ContentContainer.style.opacity = "0";
                        c.ContentContainer.style.pointerEvents = "none";
                        c.ContentContainer.style.overflowY = null;
                    }
                }
            }).Select(tabs.First().ID).WS();

            return UI.Stack(Tesserae.Stack.Orientation.Vertical).S().Children(
                pivot,
                UI.Raw(resultsContainer).WS().H(10.px()).Grow()
            );
        }

        /// <summary>
        /// File info is downloaded first, and its content type picks the viewer. On desktop with
        /// quick-look preferred, and no live preview path in the state, this method starts live PDF
        /// generation and waits for the result through a TaskCompletionSource. That source is
        /// resolved by the generating-preview websocket handler or cancelled by opening directly,
        /// and a cancellation returns an empty component. The resulting path is then passed to the
        /// PDF viewer for office documents and images.
        /// </summary>
        private async Task<IComponent> GetFullBodyFileContent(Node node, Parameters state, string initialSearchQuery, bool unreadStatus)
        {
            var fileInfo = await API.Files.DownloadFileInfo(node.UID);
            var type = FileExtensions.MimeTypeToFileType(fileInfo.ContentType);

            string livePdfPreviewUri = null;
            // A preview opened by the generating-preview modal carries the path as
            // "live-pdf-preview", so generation is not started a second time.
            var hasLivePdfPreview = state?.TryGetValue("live-pdf-preview", out livePdfPreviewUri) ?? false;

            if (!hasLivePdfPreview && App.InterfaceSettings.PreferQuickLook && App.IsDesktopApp)
            {
                var tcs = new TaskCompletionSource<string>();
                var modal = CreateGeneratingPreview(node, realOpenCall: async () =>
                {
                    tcs.SetCanceled();
                    await Helpers.Files.OpenOrNavigateToFile(node.UID, false, false);
                }, tcs);

                modal.Show();

                await Task.Delay(16);

                // CSV and TSV files are never sent for PDF generation; they are shown as text
                // instead.
                bool canGeneratePreview = !CanRenderAsTextFile(node.GetString("ContentType"));
                if (canGeneratePreview)
                {
                    var livePreviewAvailable = await API.Files.TryTriggerLivePdfPreviewGeneration(node.UID);

                    canGeneratePreview = livePreviewAvailable;
                }

                if (canGeneratePreview)
                {
                    try
                    {
                        // Blocks until the websocket reports the path. An empty path leaves
                        // hasLivePdfPreview false, so the server's existing preview status decides
                        // below.
                        livePdfPreviewUri = await tcs.Task;
                        hasLivePdfPreview = !string.IsNullOrEmpty(livePdfPreviewUri);
                    }
                    catch (TaskCanceledException)
                    {
                        return UI.Empty();
                    }
                }
                else
                {
                    modal.Hide();
                }
            }

            switch (type)
            {
                case FilesType.Text:
                    return await Views.FileEntryRendererForText.CreateFullContentAsync(fileInfo);
                case FilesType.Markdown:
                    return await Views.FileEntryRendererForMarkdown.CreateFullContentAsync(fileInfo);
                case FilesType.Website:
                    return await Views.FileEntryRendererForHTML.CreateFullContentAsync(fileInfo);
                case FilesType.Video:
                    return await Views.FileEntryRendererForVideo.CreateFullContentAsync(fileInfo);
                case FilesType.Audio:
                    return await Views.FileEntryRendererForAudio.CreateFullContentAsync(fileInfo);
                case FilesType.PDF:
                    return await Views.FileEntryRendererForPDF.CreateFullContentAsync(type, fileInfo, GetPageNumber(state), (pageNumber) => PageNumber.Value = pageNumber, isDedicatedPdf: true, initialSearchQuery, _enableHotkeys, _showDownloadOnPdf);
                case FilesType.Email:
                    // The email view call is an argument and is made before IfIndexed checks
                    // indexing; only its result is dropped when the file is not indexed.
                    return await IfIndexed(fileInfo, Views.FileEntryRendererForEmail.CreateFullContentAsync(node, unreadStatus, state));
                case FilesType.Calendar:
                    return await IfIndexed(fileInfo, Views.FileEntryRendererForEmail.CreateFullContentAsync(node, unreadStatus, state));
                case FilesType.PowerPoint:
                case FilesType.Document:
                case FilesType.Spreadsheet:
                case FilesType.Diagram:
                    // A PDF rendering is used when the file is not CSV/TSV and either a live
                    // preview exists or the server reports a preview other than NoLiveCopy.
                    // Otherwise CSV/TSV files show as text and anything else shows the indexing
                    // view with download options.
                    bool canRenderAsPdf = !CanRenderAsTextFile(fileInfo.ContentType) && (hasLivePdfPreview || (await API.Files.NodeHasPdfOrHtmlPreview(node.UID)) is not PreviewStatus.NoLiveCopy);
                    return canRenderAsPdf
                            ? await Views.FileEntryRendererForPDF.CreateFullContentAsync(type, fileInfo, GetPageNumber(state), (pageNumber) => PageNumber.Value = pageNumber, isDedicatedPdf: false, initialSearchQuery, _enableHotkeys, _showDownloadOnPdf, livePdfPreviewUri)
                            : (CanRenderAsTextFile(fileInfo.ContentType)
                                ? await Views.FileEntryRendererForText.CreateFullContentAsync(fileInfo)
                                : CreateIndexingView(fileInfo));
                case FilesType.Image:
                    // Images prefer a PDF or HTML rendering when one exists, and otherwise use the
                    // plain image viewer.
                    return (hasLivePdfPreview || (await API.Files.NodeHasPdfOrHtmlPreview(node.UID)) is not PreviewStatus.NoLiveCopy) 
                            ? await Views.FileEntryRendererForPDF.CreateFullContentAsync(type, fileInfo, GetPageNumber(state), (pageNumber) => PageNumber.Value = pageNumber, isDedicatedPdf: false, initialSearchQuery, _enableHotkeys, _showDownloadOnPdf, livePdfPreviewUri)
                            : await Views.FileEntryRendererForImage.CreateFullContentAsync(fileInfo);
                case FilesType.Json:
                    return await Views.FileEntryRendererForCode.CreateFullContentAsync(fileInfo);
                default:
                    return await Views.FileEntryRendererForUnknown.CreateFullContentAsync(fileInfo);
            }
        }

        /// <summary>
        /// Only CSV and TSV MIME types count; matching is exact and case-sensitive.
        /// </summary>
        internal static bool CanRenderAsTextFile(string contentType)
        {
            return contentType switch
            {
                "text/csv" or "text/tab-separated-values" => true,
                _ => false,
            };
        }

        /// <summary>
        /// A file that is not indexed shows the indexing/download view. Otherwise the already
        /// started view task is returned unchanged.
        /// </summary>
        private static Task<IComponent> IfIndexed(FileInfo fileInfo, Task<IComponent> otherTask)
        {
            if (!fileInfo.Indexed)
            {
                return Task.FromResult<IComponent>(CreateIndexingView(fileInfo));
            }
            else
            {
                return otherTask;
            }
        }

        /// <summary>
        /// Lookup order is preview state, then the route query string, then 1. A state value "abc"
        /// fails to parse and falls through to the query string rather than straight to 1.
        /// </summary>
        private static int GetPageNumber(Parameters state)
        {
            if (state != null && state.TryGetValue(PageNumberOptionName, out var value) && int.TryParse(value, out var newPageNumber))
                return newPageNumber;
            else if (int.TryParse(RouteQueryString.TryToGet(PageNumberOptionName), out newPageNumber))
                return newPageNumber;
            else
                return 1;
        }

        /// <summary>
        /// Splits the original (or transformed) path on both slash kinds and drops the file name. A
        /// path is rendered only with at least two parts and either exactly two or a second part
        /// that is not a valid UID128. When there are more than 3 folder chunks, the middle ones
        /// are hidden behind a "..." button that reveals them. Clicking the path copies the full
        /// path, and a transformer exception is logged while the original name is kept.
        /// </summary>
        private static bool TryGetPath(FileInfo fileInfo, out IComponent rendered)
        {
            List<HTMLSpanElement> renderedPath;
            string fullFilePath = fileInfo.OriginalName;

            if (App.Settings.Files.FilePathTransformer != null)
	        {
                try
                {
                    fullFilePath = App.Settings.Files.FilePathTransformer(fileInfo);
                }
                catch (Exception ex)
                {
                    console.log(string.Format("Error transforming file path for file {0}", fileInfo.UID));
                    console.log(ex);
                }
            }

            var path = fullFilePath;
            var parts = path.Split(new char[] { '\\', '/' }, StringSplitOptions.RemoveEmptyEntries);
            rendered = null;
            if (parts.Length > 1 && (parts.Length == 2 || !UID128.IsValid(parts[1])))
            {
                var pathChunks = parts.Take(parts.Length - 1).ToArray();// remove file name

                renderedPath = pathChunks.Select((x, i) =>
                    i == 0 ? UI.Span(UI._(text: x)) :
                    UI.SPAN(UI.Span(UI._("mr-1 ml-1 text-muted fal fa-chevron-right")), UI.Span(UI._(text: x)))
                ).ToList();

                if(renderedPath.Count > 3)
                {
                    // For "a/b/c/d/e/file.pdf" the chunks are a..e (5). Only index 2 (c) is
                    // hidden, since i stops before 5-2=3, and "..." is inserted at index 2, giving
                    // a > b > ... > d > e.
                    for (int i = 2; i < renderedPath.Count - 2; i++)
                    {
                        renderedPath[i].classList.add("d-none");
                    }

                    var clickToExpand = UI.Button(UI._("p-0 pr-1 btn btn-link", text: "..."));
                    clickToExpand.onclick = (e) =>
                    {
                        e.StopEvent();
                        for (int i = 0; i < renderedPath.Count; i++)
                        {
                            renderedPath[i].classList.remove("d-none");
                        }
                        // The "..." button hides its own wrapper once everything is shown, so the
                        // path cannot be collapsed again.
                        clickToExpand.parentElement.classList.add("d-none");
                    };

                    renderedPath.Insert(2, UI.SPAN(UI.I(UI._("mr-1 ml-1 text-muted fal fa-chevron-right")), clickToExpand));
                }
                var component = UI._("tss-text-ellipsis tss-fontsize-tiny");
                var icon = UI.I(UI._("fal fa-copy pl-2"));
                var text = UI._("pl-2");
                HTMLDivElement div = UI.Div(component, icon, UI.Span(text, renderedPath.ToArray()));

                div.style.cursor = "pointer";
                div.style.maxWidth = "150px";
                Script.Write("tippy({0}, { content: {1}, trigger: 'mouseenter', delay: [300,0], duration: [] });", div, T.t($"Click to copy: {fullFilePath}"));
                div.onclick = (e) =>
                {
                    e.StopEvent();

                    ElectronBridge.CopyToClipboard(fullFilePath, true, "📋 File path copied!");
                };
                rendered = UI.Raw(div);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Files that are not indexed show nothing on desktop, and elsewhere show an
        /// invalid-content or not-yet-indexed note depending on Blocked. Indexed files get a
        /// deferred gallery, with a spinner until the page count arrives. Thumbnails load one after
        /// another, each image's onload adding the next, for at most 16 pages (indices 0 to 15).
        /// </summary>
        private IComponent GetThumbnailGallery(Node node, bool isPDF, bool isVideo)
        {
            if (!node.GetBool("Indexed"))
            {
                if (App.IsDesktopApp)
                {
                    return UI.Empty();
                }

                if (node.GetBool("Blocked"))
                    return UI.TextBlock(T.t("Invalid file content")).Secondary().Tiny();
                else
                    return UI.TextBlock(T.t("Content not indexed yet")).Secondary().Tiny();
            }

            return UI.Defer(async () =>
            {
                var pagesResponse = await API.Aggregated.GetFilePagesCountAsync(node.UID);

                // A file reporting zero pages gets an empty element, so no gallery is shown.
                if (pagesResponse.Pages == 0)
                    return UI.Raw();

                var gallery = new ThumbnailGalery();

                // A server-side PDF render makes the file count as a PDF even when the caller
                // passed false.
                isPDF |= pagesResponse.HasPDFRender;

                HTMLElement.onclickFn onSelectPage = (e) =>
                {
                    e.StopEvent();
                    // If this node is already open in the PDF viewer, the first thumbnail jumps to
                    // page 1 in place instead of opening another preview.
                    if (PdfViewer.Current != null && PdfViewer.Current.UID == node.UID)
                    {
                        PdfViewer.Current.GoToPage(1);
                    }
                    else
                    {
                        NodePreview.For(node.UID, null, false);
                    }
                };

                HTMLElement firstImage = CreateThumbnailForPage(node, 0, pagesResponse, isPDF, isVideo);
                if (App.InterfaceSettings.PreferQuickLook)
                {
                    firstImage.onclick += onSelectPage;
                }
                firstImage.onload = (Event _) => NextImage(0);
                gallery.AddImage(firstImage);

                void NextImage(int p)
                {
                    // On the first loaded image, the nearest "search-hit-body" ancestor loses its
                    // max height so further thumbnail rows are not cut off.
                    if (p == 0)
                    {
                        var parent = gallery.Render().parentElement;
                        for (; parent != null; parent = parent.parentElement)
                        {
                            if (parent.classList.contains("search-hit-body"))
                            {
                                parent.style.maxHeight = ""; // allow showing all rows
                                break;
                            }
                        }
                    }

                    // With 3 pages, thumbnails 1 and 2 are added and loading stops at p=2, since
                    // min(2, 15)=2. With 40 pages it stops at index 15.
                    if (p < Math.Min((int)pagesResponse.Pages - 1, 15))
                    {
                        p++;
                        // The page index is copied for the closures, because p is the loop value
                        // passed on to the next NextImage call.
                        int pageI = p;
                        var img = CreateThumbnailForPage(node, p, pagesResponse, isPDF, isVideo);
                        img.onload = (_) => NextImage(pageI);
                        if (App.InterfaceSettings.PreferQuickLook)
                        {
                            img.onclick += (e) =>
                            {
                                e.StopEvent();
                                if (PdfViewer.Current != null && PdfViewer.Current.UID == node.UID)
                                {
                                    // Page numbers are one-based, so thumbnail index pageI maps to
                                    // page pageI + 1.
                                    PdfViewer.Current.GoToPage(pageI + 1);
                                }
                                else
                                {
                                    NodePreview.For(node.UID, new Parameters().With(PageNumberOptionName, (pageI + 1).ToString()), false);
                                }
                            };
                        }
                        gallery.AddImage(img);
                    }
                }

                return gallery;
            }, UI.Spinner().Large().PL(56));
        }

        /// <summary>
        /// The thumbnail URL includes the file id, the zero-based page index and the current user
        /// id, and an image that fails to load is hidden rather than shown broken.
        /// </summary>
        private HTMLElement CreateThumbnailForPage(Node node, int pageIndex, FilePagesResponse pagesResponse, bool isPDF, bool isVideo)
        {
            var img = UI.Image(UI._("card-thumbnail", src: "assets/img/empty.gif"));

            img.style.border = "";

            img.onerror = (ErrorEvent _) => img.style.display = "none";

            img.src = REQ.New("files", "file", node.UID, "content", "page", pageIndex.ToString(), "thumbnail", CurrentUser.UID).GetURL();

            return img;
        }

        /// <summary>
        /// For the four listed online-editor MIME types it yields a matching office or SVG export
        /// and then a PDF export. Any other type hits yield break before the PDF line, so it yields
        /// nothing. Each tuple holds the target MIME type, the button label and an optional icon.
        /// </summary>
        internal static IEnumerable<(string, string, UIcons?)> GetExportFileInfo(string contentType)
        {
            switch (contentType)
            {
                case "application/vnd.google-apps.presentation":
                    yield return ("application/vnd.openxmlformats-officedocument.presentationml.presentation", T.t("Export as PPTX"), UIcons.FilePowerpoint);
                    break;
                case "application/vnd.google-apps.document":
                    yield return ("application/vnd.openxmlformats-officedocument.wordprocessingml.document", T.t("Export as DOCX"), UIcons.FileWord);
                    break;
                case "application/vnd.google-apps.spreadsheet":
                    yield return ("application/vnd.openxmlformats-officedocument.spreadsheetml.sheet", T.t("Export as XLSX"), UIcons.FileExcel);
                    break;
                case "application/vnd.google-apps.drawing":
                    yield return ("image/svg+xml", T.t("Export as SVG"), UIcons.FileCode);
                    break;
                default:
                    yield break;
            }
            yield return ("application/pdf", T.t("Export to PDF"), UIcons.FilePdf);
        }

        /// <summary>
        /// Shows the file name without its folder path. When downloads are enabled, it adds a
        /// download button and one button per export from GetExportFileInfo. With no slash,
        /// lastSlash is -1 and the whole name is shown.
        /// </summary>
        private static IComponent CreateIndexingView(FileInfo fileInfo)
        {
            int lastSlash = fileInfo.OriginalName.LastIndexOfAny(new char[] { '\\', '/' });

            var bodyContent = UI.VStack().WS().MaxWidth(500.px()).AlignItemsCenter().Children(
                UI.TextBlock(fileInfo.OriginalName.Substring(lastSlash + 1)).SemiBold().Primary().Ellipsis().WS()
            );

            if (!App.InterfaceSettings.DisableDownloads)
            {
                bodyContent.Add(UI.TextBlock(T.t("You can download the file below.")).Secondary().WS());

                bodyContent.Add(UI.Button(T.t("Download")).PT(16).SetIcon(Tesserae.UIcons.ArrowToBottom)
                    .OnClick(() => Helpers.Files.DownloadFile(fileInfo.UID, null, true).FireAndForget()));

                // Each button's closure captures the loop variable data, so each download requests
                // its own target MIME type.
                foreach (var data in GetExportFileInfo(fileInfo.ContentType))
                {
                    bodyContent.Add(UI.Button(data.Item2)
                        .PT(16)
                        .SetIcon(data.Item3 ?? Tesserae.UIcons.ArrowToBottom)
                        .OnClick(() => Helpers.Files.DownloadFile(fileInfo.UID, data.Item1, true).FireAndForget()));
                }
            }

            return UI.BackgroundArea(UI.Card(bodyContent).P(32)).S();
        }

        [ObjectLiteral]
        private class EmailMetadata
        {
            public string Subject { get; set; }
        }

        [ObjectLiteral]
        private class ExternalMetadata
        {
            public string External { get; set; }
        }

        /// <summary>
        /// Visual, page-based types return true, and every other type, listed or not, returns
        /// false.
        /// </summary>
        internal static bool ShouldKeepBodyInResults(Node node)
        {
            switch (FileExtensions.MimeTypeToFileType(node.GetString("ContentType")))
            {
                case FilesType.PowerPoint:
                case FilesType.PDF:
                case FilesType.Document:
                case FilesType.Image:
                case FilesType.Spreadsheet:
                case FilesType.Diagram:
                case FilesType.Video:
                    return true;
                case FilesType.Email:
                case FilesType.Zip:
                case FilesType.Text:
                case FilesType.Website:
                case FilesType.None:
                case FilesType.Markdown:
                case FilesType.Calendar:
                    return false;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Pairs a pivot id and title with an absolutely positioned container that fills the
        /// results area and a render function that GetFullBodyContent calls at most once per tab.
        /// </summary>
        private sealed class FileEntryContentTab
        {
            public FileEntryContentTab(string id, string name, bool startHidden, Func<IComponent> render)
            {
                this.ID = id;
                this.Name = name;
                this.ContentContainer = GetEmptyContentContainerForTab(startHidden);
                this.Render = render;
            }

            public string ID { get; }
            public string Name { get; }
            public HTMLElement ContentContainer { get; }
            public Func<IComponent> Render { get; }

            private static HTMLElement GetEmptyContentContainerForTab(bool startHidden)
            {
                var div = UI.DIV();
                div.style.position = "absolute";
                div.style.top = div.style.left = div.style.right = div.style.bottom = "0";
                if (startHidden)
                    div.style.opacity = "0";
                // Every container starts without pointer events, even the visible one, until tab
                // navigation restores them on the selected tab.
                div.style.pointerEvents = "none";

                return div;
            }
        }

        /// <summary>
        /// A definition is accepted only when its content view has tabs and the first is a
        /// TabContent titled "Content". Null or any other shape is replaced by the default from
        /// GetEmpty, so callers never receive null.
        /// </summary>
        public static NodeRendererDefinition Validate(NodeRendererDefinition definition)
        {
            if (definition is not null &&
                definition.ContentView is TabsContent tabsContent &&
                tabsContent.Tabs.Length >= 1 &&
                tabsContent.Tabs[0] is TabContent firstTab)
            {
                if (firstTab.Title == ContentTabName)
                {
                    return definition;
                }
            }
            return GetEmpty();
        }

        /// <summary>
        /// The first call looks up the "_FileEntry" custom renderer and validates it, and later
        /// calls return the cached result until ResetDefinition clears it. A missing entry becomes
        /// the default definition.
        /// </summary>
        public static NodeRendererDefinition GetCustomRenderer()
        {
            if (_fileNodeRenderer is null)
            {
                _fileNodeRenderer = SchemaManager.CustomNodeRenderers.TryGetValue("_FileEntry", out var node) ? node : null;
                _fileNodeRenderer = Validate(_fileNodeRenderer);
            }
            return _fileNodeRenderer;
        }

        /// <summary>
        /// Builds the default definition: a single "Content" tab plus footer links to attachments,
        /// notes and related items. Only the desktop app also gets the parent-folder link, listed
        /// first.
        /// </summary>
        public static NodeRendererDefinition GetEmpty()
        {
            var definition = NodeRendererDefinition.GetEmpty();
            definition.ContentView = 
                new TabsContent(new TabContent(ContentTabName, "file", new PlainTextContent("... the file content will show here ...")));
            
            if (App.IsDesktopApp)
            {
                definition.Footer = new[]
                {
                    new NeighborsLinks("_Folder", "_ParentFolder"),
                    new NeighborsLinks("_FileEntry", "_AttachmentOf"),
                    new NeighborsLinks("_FileEntry", "_HasAttachment"),
                    new NeighborsLinks("_Message", "_AttachmentOf"),
                    new NeighborsLinks("_Issue", "_AttachmentOf"),
                    new NeighborsLinks("_WebPage", "_AttachmentOf"),
                    new NeighborsLinks("_TicketComment", "_AttachmentOf"),
                    new NeighborsLinks("_Ticket", "_AttachmentOf"),
                    new NeighborsLinks("_Note", "_HasNote"),
                };
            }
            else
            {
                definition.Footer = new[]
                {
                    new NeighborsLinks("_FileEntry", "_AttachmentOf"),
                    new NeighborsLinks("_FileEntry", "_HasAttachment"),
                    new NeighborsLinks("_Message", "_AttachmentOf"),
                    new NeighborsLinks("_Issue", "_AttachmentOf"),
                    new NeighborsLinks("_WebPage", "_AttachmentOf"),
                    new NeighborsLinks("_TicketComment", "_AttachmentOf"),
                    new NeighborsLinks("_Ticket", "_AttachmentOf"),
                    new NeighborsLinks("_Note", "_HasNote"),
                };
            }
            return definition;
        }

        /// <summary>
        /// The next GetCustomRenderer call then re-reads and re-validates the schema's custom
        /// renderer.
        /// </summary>
        public static void ResetDefinition()
        {
            _fileNodeRenderer = null;
        }

        /// <summary>
        /// Only a first-position TabContent titled "Content" is locked, keeping the tab that
        /// Validate requires; every other item stays editable.
        /// </summary>
        public static bool ShouldAllowEdit(object o, int index)
        {
            switch (o)
            {
                case TabContent tc when index == 0 && tc.Title == ContentTabName:
                    return false;
                default:
                    return true;
            }
        }

        /// <summary>
        /// The file name's extension is tried first; the MIME type is used only when the extension
        /// gives no known type.
        /// </summary>
        public static FilesType GetFileType(Node node)
        {
            var type = FileExtensions.GetFileType(node.GetString("OriginalName"));

            if (type == FilesType.None) // Try using content type metadata as a fallback for files with unknown extension
            {
                type = FileExtensions.MimeTypeToFileType(node.GetString("ContentType"));
            }

            return type;
        }

        /// <summary>
        /// Sets imageUrl to an icon for the file type and returns a pair. The first value is true
        /// on every path. The second is true for presentations, PDFs, documents, spreadsheets,
        /// images, diagrams and videos, and false otherwise. Emails use an open or closed envelope
        /// by read state, replaced by the sender's photo when a From id exists. Other types use the
        /// node's extension, or the first extension of its MIME type, with a leading dot added.
        /// </summary>
        public static (bool, bool) GetExtensionImg(FilesType fileType, Node node, SettableObservable<string> imageUrl)
        {
            switch (fileType)
            {
                case FilesType.PowerPoint:
                    imageUrl.Value = ElectronBridge.ExtensionImageOr(".pptx", "./assets/img/icons/slides.svg", App.InterfaceSettings?.HasPowerPoint ?? false, "./assets/img/icons/app/microsoft-powerpoint.png");
                    return (true, true);
                case FilesType.PDF:
                    imageUrl.Value = ElectronBridge.ExtensionImageOr(".pdf", "./assets/img/icons/pdfs.svg", true);
                    return (true, true);
                case FilesType.Document:
                    switch(node.GetString("ContentType"))
                    {
                        // OneNote MIME types under the document type get their own extension icon
                        // instead of the .docx one.
                        case "application/onenote":
                        case "application/msonenote":
                            imageUrl.Value = ElectronBridge.ExtensionImageOr(".one", "./assets/img/icons/logos/onenote.svg", App.InterfaceSettings?.HasWord ?? false);
                            break;
                        default:
                            imageUrl.Value = ElectronBridge.ExtensionImageOr(".docx", "./assets/img/icons/docs.svg", App.InterfaceSettings?.HasWord ?? false, "./assets/img/icons/app/microsoft-word.png");
                            break;
                    }
                    return (true, true);
                case FilesType.Email:
                    var unread = node.GetBool("Unread");
                    imageUrl.Value = unread ? "./assets/img/icons/email.svg" : "./assets/img/icons/email-open.svg";
                    if (node.UnsafeTryGetAs<UID128>("From", out var fromUid))
                    {
                        imageUrl.Value = _UserRenderer.GetUserPhotoUrl(fromUid);
                    }
                    return (true, false);
                case FilesType.Text:
                    imageUrl.Value = ElectronBridge.ExtensionImageOr(".txt", "./assets/img/icons/text.svg", true);
                    return (true, false);
                case FilesType.Spreadsheet:
                    imageUrl.Value = ElectronBridge.ExtensionImageOr(".xlsx", "./assets/img/icons/sheets.svg", App.InterfaceSettings?.HasExcel ?? false, "./assets/img/icons/app/microsoft-excel.png");
                    return (true, true);
                default:
                    {
                        string extension = node.GetString("Extension");
                        if(string.IsNullOrWhiteSpace(extension))
                        {
                            var contentType = node.GetString("ContentType");
                            if(!string.IsNullOrWhiteSpace(contentType))
                            {
                                // If the MIME type maps to no extension, extension stays empty and
                                // the type's default image is used below.
                                FileExtensions.MimeTypeToExtensions(contentType).TryGetFirst(out extension);
                            }
                        }

                        if(!string.IsNullOrWhiteSpace(extension))
                        {
                            if(!extension.StartsWith("."))
                                extension = "." + extension;
                            imageUrl.Value = ElectronBridge.ExtensionImageOr(extension, "./assets/img/icons/text.svg", true);
                        }
                        else 
                        {
                            imageUrl.Value = DefaultFileTypeImage(fileType);
                        }
                    }
                    switch (fileType)
                    {
                        case FilesType.Image:
                        case FilesType.Diagram:
                        case FilesType.Video:
                            return (true, true);
                        default:
                            return (true, false);
                    }
            }
        }

        /// <summary>
        /// Types not listed here, such as documents or text, get null.
        /// </summary>
        private static string DefaultFileTypeImage(FilesType fileType)
        {
            switch (fileType)
            {
                case FilesType.Zip:
                    return "./assets/img/icons/archives.svg";
                case FilesType.Image:
                    return "./assets/img/icons/images.svg";
                case FilesType.Website:
                    return "./assets/img/icons/website.svg";
                case FilesType.Diagram:
                    return "./assets/img/icons/diagrams.svg";
                case FilesType.Video:
                    return "./assets/img/icons/videos.svg";
                case FilesType.Markdown:
                    return "./assets/img/icons/markdown.svg";
                case FilesType.Audio:
                    return "./assets/img/icons/audio.svg";
                case FilesType.ePub:
                    return "./assets/img/icons/book.svg";
                case FilesType.Calendar:
                    return "./assets/img/icons/calendar.svg";
                case FilesType.None:
                    return "./assets/img/icons/files.svg";
            }
            return null;
        }

        /// <summary>
        /// Walks up from the element's parent and returns the first ancestor with
        /// "rendered-search-result", or null when there is none. The element itself is never
        /// checked.
        /// </summary>
        internal static HTMLElement req(HTMLElement element)
        {
            HTMLElement found = element.parentElement;
            while (found != null && !found.classList.contains("rendered-search-result"))
            {
                found = found.parentElement;
            }

            if (found != null && found.classList.contains("rendered-search-result"))
            {
                return found;
            }
            else
            {
                return null;
            }
        }
    }
}
