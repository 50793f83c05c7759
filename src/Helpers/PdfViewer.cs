/*
 * Embeds a JavaScript PDF viewer driven through pdf.js and exposes its search, outline, page and
 * zoom calls as a typed C# object. RenderInto creates the viewer and returns at once, but loading
 * starts only when the container is mounted. At that point a progress modal is shown, the lazily
 * built static loader is called, and the returned document object is kept. The loader's readiness
 * callback completes the task handed back to the caller, and every instance method except
 * AutoInitialZoom and ClearSearch checks IsReady itself; those two reach that check through the
 * calls they make. When the container is removed, the document is destroyed, and the static
 * Current is cleared if it still points to that viewer.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using H5;
using static H5.Core.dom;
using Tesserae;

namespace Mosaik.Helpers
{
    public sealed class PdfViewer
    {
        /// <summary>
        /// Search also sends type.ToString(), so the JavaScript side receives the member names
        /// "First", "Next", "Previous" or "Again".
        /// </summary>
        [Enum(Emit.StringName)]
        public enum FindOptions
        {
            First, Next, Previous
            , Again
        }

        /// <summary>
        /// Wraps the JavaScript object the loader returns; each member forwards to the JavaScript
        /// method or property named in its Name attribute.
        /// </summary>
        [External]
        private sealed class PdfDocument : JSWrapper
        {
            [External]
            public sealed class PdfDocumentZoom : JSWrapper
            {
                [Name("fitToPage")]
                public void FitToPage() => Call("fitToPage");
                [Name("fitToPageWidth")]
                public void FitToPageWidth() => Call("fitToPageWidth");
                [Name("fitToPageHeight")]
                public void FitToPageHeight() => Call("fitToPageHeight");
                [Name("factor")]
                public void Factor(float multiplier) => Call("factor", multiplier);
            }

            public PdfDocumentZoom Zoom { [Name("zoom")] get => Get<PdfDocumentZoom>("zoom"); }
            [Name("goToPage")]
            public void GoToPage(int pageNumber) => Call("goToPage", pageNumber);
            [Name("search")]
            public void Search(string[] searchFor, FindOptions type, bool entireWord) => Call("search", searchFor, type.ToString(), entireWord);
            [Name("getOutline")]
            public void GetOutline(Action<Tesserae.ReadOnlyArray<OutlineItem>> onReady) => Call("getOutline", onReady);
            [Name("destroy")]
            public void Destroy() => Call("destroy");
        }

        [External]
        public sealed class OutlineItem : JSWrapper
        {
            public bool Bold { [Name("bool")] get => Get<bool>("bool"); }
            public bool Italic { [Name("italic")] get => Get<bool>("italic"); }
            public string Title { [Name("title")] get => Get<string>("title"); }
            public Tesserae.ReadOnlyArray<byte> Color { [Name("color")] get => Get<Tesserae.ReadOnlyArray<byte>>("color"); }
            /// <summary>
            /// Outline entries nest: each item can hold child items of the same type, forming a
            /// tree.
            /// </summary>
            public Tesserae.ReadOnlyArray<OutlineItem> Items { [Name("items")] get => Get<Tesserae.ReadOnlyArray<OutlineItem>>("items"); }
            [Name("jumpTo")]
            public void JumpTo() => Call("jumpTo");
        }

        /// <summary>
        /// The parameters match, in the same order, those of the JavaScript function built in
        /// InitializePdfViewerLoader.
        /// </summary>
        private delegate PdfDocument LoadDocument(string url, int rangeChunkSize, HTMLElement container, Action readyForInteraction, PageChanged pageChanged, SearchResultCountChanged searchResultCountChanged, Action<float> progressCallback, Action<object> errorCallback);
        /// <summary>
        /// Built once on the first RenderInto and shared by all viewers afterwards.
        /// </summary>
        private static LoadDocument _initializer;
        private readonly HTMLElement _container;
        private PdfDocument _document;
        /// <summary>
        /// Set only in the loader's readiness callback; together with _document it decides IsReady.
        /// </summary>
        private bool _hasReachedDocumentInit;
        
        public UID.UID128 UID;

        /// <summary>
        /// Holds the viewer from the latest RenderInto call. Removing an older viewer's container
        /// leaves a newer viewer here untouched, because the check compares against the viewer
        /// being removed.
        /// </summary>
        public static PdfViewer Current;

        private PdfViewer(HTMLElement container)
        {
            _container = container;
            _document = null;
            _hasReachedDocumentInit = false;
        }

        public delegate void PageChanged(int pageNumber, int totalNumberOfPages);
        private delegate void SearchResultCountChanged(string query, int matchNumber, int totalNumberOfMatches);

        /// <summary>
        /// The readyForInteraction task completes only through the loader's readiness callback. The
        /// error and cancel paths leave it pending, so awaiting it after a failed load does not
        /// return.
        /// </summary>
        public static PdfViewer RenderInto(UID.UID128 uid, string url, int rangeChunkSize, HTMLElement container, PageChanged pageNumberUpdated, Action<string> searchResultsUpdated, Action onDestroy, out System.Threading.Tasks.Task readyForInteraction)
        {
            // Rejects a null, empty or whitespace url before any DOM changes are made.
            if (string.IsNullOrWhiteSpace(url))
                throw new ArgumentException("Empty url");

            // Removes every element whose id is "undefined" now and again five seconds later.
            RemoveInvalidFileInput();
            window.setTimeout(_ => RemoveInvalidFileInput(), 5000);
            // The localization link is added only when none of that type exists, so repeated
            // viewers do not duplicate it in the head.
            if (!document.querySelectorAll("link[type=\"application/l10n\"]").Any())
            {
                var link = document.createElement("link");
                link.setAttribute("rel", "resource");
                link.setAttribute("type", "application/l10n");
                link.setAttribute("href", "./assets/js/pdf/locale/locale.json");
                document.getElementsByTagName("head")[0].appendChild(link);
            }
            
            // pdfBody is absolutely positioned to fill the relative wrapper added further down and
            // scrolls its own content.
            var pdfBody = Tesserae.UI.Div(Tesserae.UI._("pdfBody", styles: s => {
                s.position = "absolute";
                s.width = "100%";
                s.height = "100%";
                s.overflow = "auto";
                s.background = "var(--tss-secondary-background-color)";
            }), Tesserae.UI.Div(Tesserae.UI._("pdfViewer w-100")));

            // Building the loader also sets the pdf.js worker source, so that happens only once
            // per page.
            _initializer = _initializer ?? InitializePdfViewerLoader();

            var viewer = new PdfViewer(container);
            viewer.UID = uid;
            Current = viewer;

            var readyForInteractionComplete = new TaskCompletionSource<bool>();
            readyForInteraction = readyForInteractionComplete.Task;
            
            // Guards the mount callback so the document is loaded at most once, even if the
            // callback fires again.
            bool once = false;
            Tesserae.DomObserver.WhenMounted(container, () =>
            {
                if (once) return;
                once = true;

                var pm = Tesserae.UI.ProgressModal().Message("Loading").ProgressIndeterminated();
                var renderedPM = pm.ShowEmbedded().S().Render();

                container.appendChild(renderedPM);

                // _document comes from the loader's return value, while readiness comes from its
                // callback; IsReady needs both.
                viewer._document = _initializer(url, rangeChunkSize, pdfBody,
                     readyForInteraction: () =>
                     {
                         // Nulling renderedPM stops the removal and cancel paths from trying to
                         // remove the modal a second time.
                         container.removeChild(renderedPM);
                         renderedPM = null;
                         viewer._hasReachedDocumentInit = true;
                         readyForInteractionComplete.TrySetResult(true);
                     },
                    pageChanged: pageNumberUpdated ?? ((pageNumber, totalNumberOfPages) => {}),
                    searchResultCountChanged: (query, matchNumber, totalNumberOfMatches) =>
                            {
                                // The match number is left-padded to floor(log10(total))
                                // characters. For example, with 250 matches log10 is about 2.40,
                                // so match 7 becomes " 7" and shows as " 7 / 250". Totals from 1
                                // to 9 give width 0, so there is no padding.
                                var match = totalNumberOfMatches > 0 ? matchNumber.ToString().PadLeft((int)Math.Floor(Math.Log10((double)totalNumberOfMatches))) : "0";
                                // A blank query clears the text; otherwise it shows "no matches",
                                // "1 match" or "n / total", each translated.
                                searchResultsUpdated?.Invoke(
                                    string.IsNullOrWhiteSpace(query)
                                    ? "" :
                                    totalNumberOfMatches == 0 ? TNT.T.t("no matches") :
                                    totalNumberOfMatches == 1 ? TNT.T.t("1 match") :
                                    TNT.T.t((FormattableString)$"{match} / {totalNumberOfMatches}")
                                );
                            },
                    progressCallback: progress =>
                    {
                        // The loader's value is multiplied by 100, so a progress of 0.42 is shown
                        // as 42.
                        pm.Progress(progress * 100f);
                    },
                    errorCallback: error => {
                        // The toast is shown only while the container is still mounted, but the
                        // modal is hidden in either case.
                        if(Tesserae.UI.IsMounted(container)) {
                            Tesserae.UI.Toast().Error(TNT.T.t("Invalid PDF"), TNT.T.t("Failed to render PDF file, this could be due to invalid or corrupt document. You can try downloading and opening it locally to check."));
                        }
                        pm.Hide();
                    }
                );

                Tesserae.DomObserver.WhenRemoved(container, () =>
                {
                    viewer._document.Destroy();
                    onDestroy?.Invoke();
                    if (Current == viewer) Current = null;
                    if(renderedPM != null) container.removeChild(renderedPM);
                });
                
                // Cancel removes the modal, destroys the document and calls onDestroy; it does not
                // clear Current. The button is collapsed at first and shown after 2.5 seconds only
                // if it is still mounted, so loads that finish sooner never show it.
                pm.WithCancel(_ =>
                {
                    if (renderedPM != null) container.removeChild(renderedPM);
                    viewer._document.Destroy();
                    onDestroy?.Invoke();
                },
                b =>
                {
                    b.IsDanger = false;
                    b.SetText(TNT.T.t("Stop loading PDF"));
                    b.Collapse();
                    window.setTimeout(_ =>
                    {
                        if (Tesserae.UI.IsMounted(b)) b.Show();
                    }, 2500);
                });

                // The relative wrapper gives the absolutely positioned pdfBody a full-height box;
                // pdfBody enters the container only here, after the loader has already been handed
                // it.
                var q = Tesserae.UI.Div(Tesserae.UI._(styles: s =>
                {
                    s.position = "relative";
                    s.height = "100%";
                }), pdfBody);
                container.appendChild(q);
                
            });

            return viewer;
        }

        /// <summary>
        /// Removes matching elements one at a time until querySelector returns null; any exception,
        /// such as a matched element with no parent, ends the loop.
        /// </summary>
        private static void RemoveInvalidFileInput()
        {
            while (true) {
                try {
                    var maybeElement = (HTMLElement) document.querySelector("#undefined");
                    if (maybeElement == null) break;
                    maybeElement.parentElement.removeChild(maybeElement);
                } catch { break; }
            }
        }

        /// <summary>
        /// A null term list counts as empty. Spaces, quotes and tabs are trimmed from each term and
        /// blank terms are dropped, so [" \"cat\" ", "", "dog"] becomes ["cat", "dog"]. With
        /// PreciseSearch on, those terms are joined into ["cat dog"] and matched as whole words;
        /// with it off, each term is sent separately without whole-word matching.
        /// </summary>
        public void Search(string[] searchFor, FindOptions searchType)
        {
            if (!IsReady)
                throw new Exception("Do not call this method until the readyForInteraction task has completed");

            searchFor = (searchFor ?? new string[0]).Select(value => value.Trim(' ', '"', '\'', '\t')).Where(value => !string.IsNullOrWhiteSpace(value)).Select(v => PrepareSearchText(v)).ToArray();
            if (PreciseSearch) {
                searchFor = new[] { string.Join(" ", searchFor) };
            }
            _document.Search(searchFor, searchType, entireWord: PreciseSearch);
        }

        /// <summary>
        /// The task completes when the JavaScript side invokes the outline callback.
        /// </summary>
        public Task<Tesserae.ReadOnlyArray<OutlineItem>> GetOutlineAsync()
        {
            if (!IsReady)
                throw new Exception("Do not call this method until the readyForInteraction task has completed");

            var tcs = new TaskCompletionSource<Tesserae.ReadOnlyArray<OutlineItem>>();
            _document.GetOutline(items => tcs.SetResult(items));
            return tcs.Task;
        }

        /// <summary>
        /// Searching for nothing clears the highlights, and because it goes through Search it also
        /// throws before the viewer is ready.
        /// </summary>
        public void ClearSearch() => Search(new string[0], FindOptions.First);

        public void GoToPage(int pageNumber)
        {
            if (!IsReady)
                throw new Exception("Do not call this method until the readyForInteraction task has completed");

            _document.GoToPage(pageNumber);
        }

        public void ZoomToFitPageWidth()
        {
            if (!IsReady)
                throw new Exception("Do not call this method until the readyForInteraction task has completed");

            _document.Zoom.FitToPageWidth();
        }

        public void ZoomToFitPage()
        {
            if (!IsReady)
                throw new Exception("Do not call this method until the readyForInteraction task has completed");

            _document.Zoom.FitToPage();
        }

        public void ZoomToFitPageHeight()
        {
            if (!IsReady)
                throw new Exception("Do not call this method until the readyForInteraction task has completed");

            _document.Zoom.FitToPageHeight();
        }
        /// <summary>
        /// Document-like file types always fit the whole page. Other types fit the page width when
        /// the container is under 600 pixels tall, so a 480-pixel container fits width and an
        /// 800-pixel one fits the page. Neither path checks IsReady here; the zoom calls do.
        /// </summary>
        public void AutoInitialZoom(Mosaik.FilesType actualType) {
            switch (actualType) {
            case Mosaik.FilesType.Presentations:
            case Mosaik.FilesType.Documents:
            case Mosaik.FilesType.Receipts:
            case Mosaik.FilesType.LaTex:
                ZoomToFitPage();
                return;
            }
            var rect = (DOMRect) _container.getBoundingClientRect();
            if (rect.height < 600) {
                ZoomToFitPageWidth();
            } else {
                ZoomToFitPage();
            }
        }
        public void ZoomFactor(float factor)
        {
            if (!IsReady)
                throw new Exception("Do not call this method until the readyForInteraction task has completed");

            _document.Zoom.Factor(factor);
        }

        public bool IsReady => _document != null && _hasReachedDocumentInit;

        /// <summary>
        /// Defaults to true, so searches join their terms and match whole words unless a caller
        /// turns this off.
        /// </summary>
        private bool preciseSearch = true;
        public bool PreciseSearch {
            get => preciseSearch;
            set => preciseSearch = value;
        }

        /// <summary>
        /// Returns a JavaScript function that forwards its arguments, in order, to the global
        /// pdf_util_LoadDocumentFunc.
        /// </summary>
        private static LoadDocument InitializePdfViewerLoader()
        {
            Script.Write("pdfjsLib.GlobalWorkerOptions.workerSrc = {0};", "pdf.worker.mjs");
            return Script.Write<LoadDocument>(@"function (url, rangeChunkSize, container, readyForInteractionCallback, pageNumberChangedCallback, searchResultCountChanged, progressCallback, errorCallback) {
              return pdf_util_LoadDocumentFunc(url, rangeChunkSize, container, readyForInteractionCallback, pageNumberChangedCallback, searchResultCountChanged, progressCallback, errorCallback);
            };");
        }

        /// <summary>
        /// Returns its input unchanged, so Search sends the trimmed terms exactly as they are.
        /// </summary>
        internal static string PrepareSearchText(string input)
        {
            return input;
        }
    }
}
