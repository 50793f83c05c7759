/*
 * Opens a modal search dialog in which the user picks a file entry node, and passes the chosen
 * node to a callback. A facet-enabled SearchArea is limited to the "_FileEntry" type. Its file
 * entry cards call the callback and close the modal when their header is clicked. On the first
 * search only, a content-type facet is preset to the MIME types of supported extensions in a fixed
 * set of file types.
 */
using System;
using System.Linq;
using H5;
using Mosaik.Components;
using Mosaik.Helpers;
using Mosaik.Schema;
using Newtonsoft.Json;
using TNT;
using Tesserae;
using Modal = Tesserae.Modal;
using static Tesserae.UI;
using Tesserae.HTML;

namespace Mosaik.FrontEnd.Desktop
{

    public class FileAttachmentSelector
    {
  
        public static void Show(Action<Node> onSelectNode)
        {
            var md = new Modal(null).H(80.vh()).W(80.vw());

            md.SetHeader(
                HStack().Children(
                    TextBlock(T.t("Select Attachment")).PL(8.px()).SemiBold().Large()
                )
            );

            var search = new SearchArea(true);

            // The OnSearch closure captures this flag, so the content-type preset is applied once
            // per dialog and later searches do not reapply it.
            bool firstSearch = true;

            search.Renderer(r => 
                r.WithCardCustomizer((node, content) => {
                    // Only file entry cards get the click handler and tooltip; this customizer
                    // leaves other cards unchanged.
                    if (node.Type == "_FileEntry")
                    {
                        content.Header.OnClick = () =>
                        {
                            // The callback runs before the modal is hidden.
                            onSelectNode(node);
                            md.Hide();
                        };
                        content.Body.Tooltip(T.t("Select"));
                    }
                })
            ).WithFacets().OnSearch(searchRequest =>
            {
                if (firstSearch)
                {
                    // Keeps word, pdf, excel, image, audio, code and geostat entries and passes
                    // their MIME types as facet values; duplicates are not removed.
                    searchRequest.SetValueFacet("_FileEntry.ContentType", default, default, default, FileExtensions.SupportedExtensionsByType.Where(kv => 
                    {
                        switch(kv.Value.fileType)
                        {
                            case FilesType.word:
                            case FilesType.pdf:
                            case FilesType.excel:
                            case FilesType.image:
                            case FilesType.audio:
                            case FilesType.code:
                            case FilesType.geostat:
                                return true;
                            default:
                                return false;
                        }
                    }).Select(kv => kv.Value.mimeType).ToArray());
                    firstSearch = false;
                }
                // Runs on every search, unlike the preset above, so results stay restricted to
                // file entries.
                searchRequest.SetBeforeTypesFacet("_FileEntry");
            }).S();
             
            md.Content(search);

            // Done closes the dialog without calling onSelectNode.
            md.SetFooterCommands(
                Button("Done")
                    .OnClick(() => md.Hide())
                    .Primary()
            );
            
            md.Show();
        }
    }
}
