/*
 * Builds image components for a file, choosing a URL by content type and page count. A full view
 * asks the server how many pages the file has. A file with one page or fewer shows a single image,
 * and a file with more shows a scrolling stack with one page preview per page. Compact views
 * always use the single-image URL from GetUrlOrThumbail.
 */
using Mosaik.Helpers;
using Newtonsoft.Json;
using System.Linq;
using System.Threading.Tasks;
using Tesserae;

using static Tesserae.UI;

namespace Mosaik.Views
{
    static class FileEntryRendererForImage
    {
        async public static Task<IComponent> CreateFullContentAsync(Schema.FileInfo fileInfo)
        {
            var pageCount = await API.Aggregated.GetFilePagesCountAsync(fileInfo.UID);

            // A count of 0 or 1 shows one image; for example, a count of 3 instead stacks the
            // previews for pages "0", "1" and "2".
            if (pageCount.Pages <= 1)
            {
                return UI.Image(GetUrlOrThumbail(fileInfo.ContentType, fileInfo.UID), "./assets/img/empty.gif").Contain()
                .S();
            }

            // Multi-page document, show each page
            return UI.VStack().S().Scroll()
                .Children(
                    System.Linq.Enumerable.Range(0, pageCount.Pages)
                        .Select(p => UI.Image(REQ.New("files", "file", fileInfo.UID, "content", "page", p.ToString(), "preview", CurrentUser.UID).GetURL(), "./assets/img/empty.gif").Contain().WS())
                        .ToArray()
                );
        }

        public static IComponent CreateCompactView(Schema.Node node)
        {
            return UI.Image(GetUrlOrThumbail(node.GetString("ContentType"), node.UID), "./assets/img/empty.gif").Contain()
                .Class("file-image");
        }

        private static string GetUrlOrThumbail(string contentType, UID.UID128 uid)
        {
            // Picks between a server page-0 preview, the raw download and the empty gif.
            switch (contentType)
            {
                // These image types get the page-0 preview instead of the original file.
                case "image/tiff":
                case "image/vnd.adobe.photoshop":
                case "image/x-adobe-dng":
                case "image/bmp":
                case "image/x-dcraw":
                case "image/heic":
                case "image/heif":
                    return REQ.New("files", "file", uid, "content", "page", "0", "preview", CurrentUser.UID).GetURL();
                case "image/vnd.affinity.template":
                case "image/vnd.affinity.photo":
                    // Affinity files get a preview only when the Electron bridge reports Windows;
                    // on any other OS they get the empty gif.
                    if (Mosaik.FrontEnd.Desktop.ElectronBridge.OS == Mosaik.FrontEnd.Desktop.OS.Windows)
                        return REQ.New("files", "file", uid, "content", "page", "0", "preview", CurrentUser.UID).GetURL();
                    return "./assets/img/empty.gif";
                default:
                    // Every other type, including a null content type, loads the original file
                    // through its download URL.
                    return REQ.New("files", "file", uid, "download", CurrentUser.UID).GetURL();
            }
        }
    }
}
