using System;
using System.Threading.Tasks;
using Mosaik.Schema;
using Tesserae;

namespace Mosaik
{
    // FileEntryRendererForPDF.CreateFullContentAsync(..., isDedicatedPdf: ...): the name the file renderer gives to isPDF (a
    // dedicated PDF is the file itself; otherwise the server's rendered PDF of it is shown). An extension, as a second member of
    // the same parameter types cannot stand beside the first.
    internal static class FileEntryRendererForPDFParameterNames
    {
        extension(Views.FileEntryRendererForPDF)
        {
            public static Task<IComponent> CreateFullContentAsync(FilesType actualType, FileInfo fileInfo, int pageNumber, Action<int> onPageNumberUpdate,
                bool isDedicatedPdf, string initialSearchQuery = null, bool enableHotkeys = true, bool showDownload = false, string livePdfPreviewUri = null)
                => Views.FileEntryRendererForPDF.CreateFullContentAsync(actualType, fileInfo, pageNumber, onPageNumberUpdate, isDedicatedPdf, initialSearchQuery, enableHotkeys, showDownload, livePdfPreviewUri);
        }
    }
}
