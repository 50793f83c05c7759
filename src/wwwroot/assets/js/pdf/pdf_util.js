// The page's PDF helper that Mosaik.Helpers.PdfViewer calls as pdf_util_LoadDocumentFunc: it shows the
// document at url in container with pdf.js's viewer (pdfjs-dist/web/pdf_viewer.mjs; window.pdfjsLib is
// loaded first by ExternalLibraries.LoadPdfAsync) and returns the handle PdfViewer drives.
window.pdf_util_LoadDocumentFunc = function (url, rangeChunkSize, container, ready, pageChanged, searchCountChanged, progress, error) {
  let viewer = null, linkService = null, eventBus = null, doc = null, task = null, destroyed = false, query = '';
  const whenShown = f => (...args) => { if (viewer) f(...args); };
  (async () => {
    const { EventBus, PDFViewer, PDFLinkService, PDFFindController, FindState } = await import(new URL('./node_modules/pdfjs-dist/web/pdf_viewer.mjs', document.baseURI).href);
    eventBus = new EventBus();
    linkService = new PDFLinkService({ eventBus });
    const findController = new PDFFindController({ eventBus, linkService });
    eventBus.on('pagesinit', () => ready());
    eventBus.on('pagechanging', e => pageChanged(e.pageNumber, viewer.pagesCount));
    eventBus.on('updatefindmatchescount', e => searchCountChanged(query, e.matchesCount.current, e.matchesCount.total));
    // pdf.js counts only the matches it finds: a search that finds none says so through its state.
    eventBus.on('updatefindcontrolstate', e => { if (e.state === FindState.NOT_FOUND) searchCountChanged(query, 0, 0); });
    task = window.pdfjsLib.getDocument({ url, rangeChunkSize });
    task.onProgress = p => { if (p.total) progress(p.loaded / p.total); };
    doc = await task.promise;
    if (destroyed) return;
    viewer = new PDFViewer({ container, eventBus, linkService, findController });
    linkService.setViewer(viewer);
    linkService.setDocument(doc);
    viewer.setDocument(doc);
  })().catch(e => { if (!destroyed) error(String(e)); });

  const outline = items => (items || []).map(i => ({
    bool: i.bold, italic: i.italic, title: i.title, color: i.color, items: outline(i.items),
    jumpTo: () => linkService.goToDestination(i.dest),
  }));
  return {
    zoom: {
      fitToPage: whenShown(() => { viewer.currentScaleValue = 'page-fit'; }),
      fitToPageWidth: whenShown(() => { viewer.currentScaleValue = 'page-width'; }),
      fitToPageHeight: whenShown(() => { viewer.currentScaleValue = 'page-height'; }),
      factor: whenShown(m => { viewer.currentScale = viewer.currentScale * m; }),
    },
    goToPage: whenShown(n => { viewer.currentPageNumber = n; }),
    // type is one of First, Next, Previous, Again (PdfViewer.FindOptions).
    search: whenShown((searchFor, type, entireWord) => {
      query = (searchFor || []).join(' ');
      eventBus.dispatch('find', { source: null, type: type === 'First' ? '' : 'again', query, caseSensitive: false, entireWord: !!entireWord, highlightAll: true, findPrevious: type === 'Previous', matchDiacritics: false });
    }),
    getOutline: whenShown(onReady => { doc.getOutline().then(items => onReady(outline(items))); }),
    destroy: () => { destroyed = true; if (task) task.destroy(); },
  };
};
