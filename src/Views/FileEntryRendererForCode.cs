/*
 * Shows a "Loading..." placeholder right away, then downloads the file as text and replaces the
 * placeholder with a code viewer whose language is chosen from the file extension.
 */
using System.Threading.Tasks;
using Mosaik.Helpers;
using Mosaik.Schema;
using Tesserae;
using TNT;
using static H5.Core.dom;

namespace Mosaik.Views;

static class FileEntryRendererForCode
{
    public static Task<IComponent> CreateFullContentAsync(FileInfo fileInfo)
    {
        var container = UI.Div(UI._("w-100 h-100"), UI.Span(UI._(text: "Loading...".t())));
        // Not awaited, so the component is returned at once and the placeholder stays until the
        // download finishes.
        ReplaceWithCodeContent(fileInfo, container).FireAndForget();
        return Tesserae.UI.Raw(container)
            .Scroll<Tesserae.Raw>().AsTask();
    }
    
    static async Task ReplaceWithCodeContent(FileInfo fileInfo, HTMLDivElement container)
    {
        var content = await API.Files.DownloadString(fileInfo.UID);
        var viewer = new CodeViewer(active: false)
            .SetText(content);

        container.ClearChildren();
        container.appendChild(viewer.Build(cv => {
                cv.SetLanguageByExtension(fileInfo.OriginalName.GetExtension());
            })
            .HS()
            .Render());
    }
}
