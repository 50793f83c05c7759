/*
 * Builds an in-browser viewer for a stored file. It picks a source URL (the original file, a
 * server-rendered PDF or a live preview) and returns an iframe for HTML previews. Otherwise it
 * lays out a toolbar row, a hidden outline sidebar and a content area that PdfViewer renders into.
 * The buttons, the search box and the hotkeys all act on the one pdf object that RenderInto
 * returns, and the search functions share the captured lastSearchFor array. Anything that needs a
 * loaded document (hotkeys, initial zoom, the page jump, the outline) waits on the
 * readyForInteraction task. PopulateOutline turns the outline tree into nested links.
 */
using System;
using System.Linq;
using System.Diagnostics.CodeAnalysis;
using System.Threading.Tasks;
using Mosaik.Helpers;
using Tesserae;
using static H5.Core.dom;
using static Tesserae.UI;
using static TNT.T;
using FileInfo = Mosaik.Schema.FileInfo;
using PreviewType = Mosaik.Schema.PreviewType;

namespace Mosaik.Views
{
    internal static class FileEntryRendererForPDF
    {
        /// <summary>
        /// Returns either an iframe component or the whole PDF viewer wrapped as a raw element;
        /// onPageNumberUpdate, when given, receives every page change reported by the viewer.
        /// </summary>
        public static async Task<IComponent> CreateFullContentAsync(FilesType actualType, FileInfo fileInfo,
            int pageNumber, Action<int> onPageNumberUpdate,
            bool isPDF = true,
            string initialSearchQuery = null,
            bool enableHotkeys = true,
            bool showDownload = false,
            string livePdfPreviewUri = null)
        {
            // Awaited before any branching, so the PDF library has loaded even on the paths that
            // end up returning an iframe.
            await ExternalLibraries.LoadPdfAsync();

            // A non-PDF file is always fetched through the aspdf endpoint below; only a real PDF
            // streams its source file directly.
            bool useRendered = (!isPDF);
            PreviewType previewType = PreviewType.None;

            // The preview type is only queried for non-PDF files without a live preview; in every
            // other case it stays None, so the HTML branch further down cannot be taken.
            if (!isPDF && livePdfPreviewUri == null)
            {
                // Does node have a PDF or HTML preview?
                previewType = await API.Files.NodeHasPdfOrHtmlPreview(fileInfo.UID);

                if (previewType != PreviewType.None)
                {
                    useRendered = true;
                }
            }

            // In the case of unrendered files, this just streams the source file.
            // In the case of rendered files, this streams the rendered PDF.
            string url = (useRendered ?
                REQ.New("files", "file", "aspdf", fileInfo.UID) :
                REQ.New("files", "file", fileInfo.UID)).GetURL();


            // If there's a live-PDF-preview, that takes precedence.
            if (!string.IsNullOrEmpty(livePdfPreviewUri))
            {
                // A live preview replaces whichever URL was chosen above, with the preview path
                // sent as the path query parameter.
                url = REQ.New("files", "file", "live-pdf-preview", fileInfo.UID)
                    .WithParameter("path", livePdfPreviewUri)
                    .GetURL();

                // In the case of an HTML live preview, we switch to an iframe-based viewer.
                if (livePdfPreviewUri.EndsWith(".html", StringComparison.OrdinalIgnoreCase))
                {
                    // Returning here skips all toolbar, search, hotkey and PdfViewer setup below.
                    return Tesserae.UI.Class(UI.IFrameFromURL(url, true).S(), "iframe-html-preview");
                }
            }
            else
            {
                if (previewType == PreviewType.HTML)
                {
                    // Same iframe viewer as the live HTML case, here pointed at the aspdf URL when
                    // the node's preview is HTML.
                    return Tesserae.UI.Class(UI.IFrameFromURL(url, true).S(), "iframe-html-preview");
                }
            }


            // Top row holding the search box and the control strip, both appended after the viewer
            // is created.
            var searchBarAndControlsRow = Div(_("pt-1 pb-1 pl-2 d-flex", styles: s =>
            {
                s.background = "var(--tss-secondary-background-color)";
                s.color = "var(--tss-secondary-foreground-color)";
                s.justifyContent = "space-between";
                s.alignItems = "center";
            }));

            // Starts hidden (display none) and is shown or hidden by ToggleOutline; the Loading
            // text stays until the outline arrives and ClearChildren replaces it.
            var pdfSideBar = Div(_(styles: s =>
            {
                s.overflowY = "auto";
                s.width = "25%";
                s.height = "100%";
                s.padding = "0.5rem";
                s.background = "var(--tss-secondary-background-color)";
                s.borderBottom = "1px solid var(--tss-secondary-foreground-color)";
                s.display = "none";
            }),
                P(_(text: "Loading..", styles: s => s.color = "#aaa"))
            );

            var pdfContent = Div(_(styles: s =>
            {
                s.overflowY = "hidden";
                s.flex = "auto";
            }));

            // The small fixed height is only a base that flex auto grows to fill the column under
            // the toolbar.
            var mainArea = Div(_(styles: s =>
            {
                s.flex = "auto";
                s.display = "flex";
                s.flexDirection = "row";
                s.height = "100px";
            }),
                pdfSideBar,
                pdfContent);

            var wrapper = Div(_(styles: s =>
            {
                s.width = "100%";
                s.height = "100%";
                s.display = "flex";
                s.flexDirection = "column";
            }),
                searchBarAndControlsRow,
                mainArea);

            var pageNumberSummary = TextBlock("").TextRight().NoWrap();
            var searchResultSummary = TextBlock("").TextCenter().NoWrap();

            // Chunk size grows with file size, with strict thresholds: 2,000,000 bytes gives 16 ×
            // 65,536 = 1,048,576; 600,000 gives 8 × 65,536 = 524,288; 500,000 or less gives
            // 65,536. Exactly 1,000,000 falls in the middle tier.
            var rangeChunkSize = ((fileInfo.Size > 1000000L) ? 16 : (fileInfo.Size > 500000L) ? 8 : 1) * (64 * 1024);

            // Besides the rendered viewer, RenderInto hands back readyForInteraction through the
            // out parameter; the three lambdas are the page-change, search-summary and cancel
            // callbacks.
            var pdf = PdfViewer.RenderInto(fileInfo.UID, url, rangeChunkSize, pdfContent,
                (pageNumberUpdate, totalNumberOfPages) =>
                {
                    // A total of 0 pages yields an empty string, which collapses the summary; page
                    // 3 of 10 shows "3 / 10".
                    var s = totalNumberOfPages == 0 ? "" : $"{pageNumberUpdate} / {totalNumberOfPages}";

                    pageNumberSummary.Text = s;

                    if (string.IsNullOrWhiteSpace(s)) pageNumberSummary.Collapse();
                    else pageNumberSummary.Show();

                    if (onPageNumberUpdate != null) onPageNumberUpdate(pageNumberUpdate);
                },
                searchResultSummaryText => searchResultSummary.Text = searchResultSummaryText,
                () =>
                {
                    // On cancel the pdf hotkey scope is dropped and the whole viewer, toolbar
                    // included, is replaced by the message card.
                    if (enableHotkeys) Hotkeys.DeleteScope("pdf");

                    ClearChildren(wrapper);

                    wrapper.appendChild(
                            BackgroundArea(
                                    Card(TextBlock("PDF loading canceled").Danger().TextCenter()).P(32)
                                ).S().Render()
                            );
                },
                out Task readyForInteraction
                );

            // Starts empty, so the first real search never counts as a repeat of the previous one.
            var lastSearchFor = new string[0];

            // Previous and next reuse the last terms and pass an explicit option, which overrides
            // the repeat detection in Search.
            var searchPrevious = Button("").LessPadding()
                .SetIcon(UIcons.Backward)
                .OnClick(() => Search(lastSearchFor, PdfViewer.FindOptions.Previous));

            var searchNext = Button("").LessPadding()
                .SetIcon(UIcons.Forward)
                .OnClick(() => Search(lastSearchFor, PdfViewer.FindOptions.Next));

            // The click handler receives the button so SearchMode can restyle it.
            var searchMode = Button("").LessPadding()
                .SetIcon(UIcons.Bullseye)
                .OnClick((b, _) => SearchMode(lastSearchFor, b));

            var zoomFit = Button("").LessPadding()
                .SetIcon(UIcons.Resize_width)
                .OnClick(() => pdf.ZoomToFitPageWidth());

            var zoomFitHeight = Button("").LessPadding()
                .SetIcon(UIcons.Resize)
                .OnClick(() => pdf.ZoomToFitPage());

            var toggleSidebar = Button("").LessPadding()
                .SetIcon(UIcons.Document_sidebar)
                .OnClick((b, _) => ToggleOutline(b));

            var zoomOut = Button("").LessPadding()
                .SetIcon(UIcons.Zoom_minus)
                .OnClick(() => pdf.ZoomFactor(1f / 1.3f));    // Inverse of 1.3

            var zoomIn = Button("").LessPadding()
                .SetIcon(UIcons.Zoom_plus)
                .OnClick(() => pdf.ZoomFactor(1.3f));

            var download = Button("").LessPadding()
                .SetIcon(UIcons.Download)
                .OnClickSpinWhile(() => Files.DownloadFile(fileInfo.UID));

            // Hidden until the first typed search, when DoSearch shows them.
            searchPrevious.Collapse();
            searchNext.Collapse();

            searchPrevious.Tooltip(t("Previous match"));
            searchNext.Tooltip(t("Next match"));
            searchMode.Tooltip(t("Precise matching"));

            zoomFit.Tooltip(t("Fit page width"));
            zoomFitHeight.Tooltip(t("Fit full page"));
            toggleSidebar.Tooltip(t("Document outline"));
            zoomOut.Tooltip(t("Zoom out"));
            zoomIn.Tooltip(t("Zoom in"));
            download.Tooltip(t("Download"));

            // The download button is built either way and only collapsed when not requested.
            if (!showDownload) download.Collapse();

            var controls = HStack().AlignItemsCenter().WS().PL(2).PR(12).Children(
                searchMode,
                searchPrevious,
                searchResultSummary,
                searchNext,
                Empty().Grow(),
                toggleSidebar,
                zoomOut,
                zoomIn,
                zoomFit,
                zoomFitHeight,
                download,
                Empty().Grow(),
                pageNumberSummary
                );

            var searchBox = SearchBox("")
                .SetPlaceholder(t("Find in document..."))
                .SearchAsYouType();

            // With search-as-you-type, every change in the box runs DoSearch.
            searchBox.OnSearch((sb, term) => DoSearch(term));

            var renderedSearchBox = searchBox.Render();

            // The box stays faded until the document is ready for interaction, when the
            // continuation shows it.
            searchBox.Fade();
            
            renderedSearchBox.style.flex = "auto";
            renderedSearchBox.style.width = "70%";
            renderedSearchBox.style.borderRadius = "8px";

            searchBarAndControlsRow.appendChild(renderedSearchBox);

            searchBarAndControlsRow.appendChild(controls.Render());
            
            // FireAndForget lets the method return the wrapper at once while this continuation
            // runs after the document is ready.
            readyForInteraction.ContinueWith(async task =>
            {
                searchBox.Show();

                if (enableHotkeys)
                {
                    Hotkeys.Bind("Control+f, Control+s", new Hotkeys.Option { scope = "pdf" },
                        (e, hh) =>
                        {
                            StopEvent(e);
                            searchBox.Focus();
                        });

                    Hotkeys.SetScope("pdf");
                }

                // The initial zoom runs one second later; if AutoInitialZoom throws, the early
                // return also skips applying the initial search query.
                window.setTimeout(_ =>
                {
                    try
                    {
                        pdf.AutoInitialZoom(actualType);
                    }
                    catch
                    {
                        return;
                    }

                    if (enableHotkeys)
                    {
                        // The initial query is only filled in when hotkeys are enabled.
                        if (!string.IsNullOrWhiteSpace(initialSearchQuery))
                        {
                            searchBox.SetText(initialSearchQuery);
                        }
                    }
                }, 1000);

                // Page 1 or lower leaves the viewer on its starting page.
                if (pageNumber > 1) pdf.GoToPage(pageNumber);

                var outline = await pdf.GetOutlineAsync();

                ClearChildren(pdfSideBar);

                // Either the outline links or a note replaces the Loading placeholder cleared just
                // above.
                if (outline.Any())
                {
                    PopulateOutline(outline, pdfSideBar);
                }
                else
                {
                    pdfSideBar.appendChild(P(_(text: t("This PDF doesn't have any outline information to display here"), styles: s => s.color = "#aaa")));
                }
            }).FireAndForget();

            return Raw(wrapper);

            // Splits on single spaces, so "foo bar" becomes ["foo", "bar"], while a double space
            // yields an empty term between them.
            void DoSearch(string searchTerm)
            {
                Search(searchTerm.Split(' '));

                searchPrevious.Show();
                searchNext.Show();
            }

            void Search(string[] searchFor, PdfViewer.FindOptions? findOptions = null)
            {
                // If user taps the same search term over and over, highlight the next instance of it
                var isSameSearch = (searchFor.Length == lastSearchFor.Length) && searchFor.Zip(lastSearchFor, (x, y) => x == y).All(doesTermMatch => doesTermMatch);

                // With no explicit option, a repeat uses Again and a new search uses 0; a button's
                // option always wins.
                pdf.Search(searchFor,
                    (findOptions == null) ? (isSameSearch ? PdfViewer.FindOptions.Again : 0) : (PdfViewer.FindOptions)findOptions);

                lastSearchFor = searchFor;
            }

            void SearchMode(string[] searchFor, Button button)
            {
                // Flipping the mode restarts the current terms from the first match.
                pdf.PreciseSearch = !pdf.PreciseSearch;

                pdf.Search(searchFor, PdfViewer.FindOptions.First);

                lastSearchFor = searchFor;

                // The button is highlighted while extended matching is active, that is, when
                // precise search is off.
                button.IsPrimary = !pdf.PreciseSearch;
                button.Tooltip(pdf.PreciseSearch ? "Precise matching" : "Extended matching");
            }

            void ToggleOutline(Button button)
            {
                // Toggles between hidden and the default display, and highlights the button while
                // the sidebar is visible.
                pdfSideBar.style.display = (pdfSideBar.style.display == "none") ? "" : "none";
                button.IsPrimary = pdfSideBar.style.display == "";
            }
        }

        /// <summary>
        /// Appends one div per item to the container and recurses into child items, so each nesting
        /// level is indented a further 1rem.
        /// </summary>
        internal static void PopulateOutline(ReadOnlyArray<PdfViewer.OutlineItem> items, HTMLElement container)
        {
            foreach (var item in items)
            {
                var div = DIV();

                var a = A(_(href: "#", text: item.Title, styles: s => s.color = "var(--tss-secondary-foreground-color)"));

                // The click event is stopped before jumping, keeping the placeholder href from
                // acting as a link.
                a.onclick = e =>
                {
                    StopEvent(e);

                    item.JumpTo();
                };

                if (item.Bold)
                {
                    a.SetStyle(s => s.fontWeight = "bold");
                }

                if (item.Italic)
                {
                    a.SetStyle(s => s.fontStyle = "italic");
                }

                div.appendChild(a);

                // Items with no children get no nested div.
                if (item.Items.Any())
                {
                    var div2 = Div(_(styles: s => s.marginLeft = "1rem"));

                    PopulateOutline(item.Items, div2);

                    div.appendChild(div2);
                }

                container.appendChild(div);
            }
        }
    }
}
