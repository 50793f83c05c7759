/*
 * Renders nodes of type "_WebPage" as cards. The compact view shows the header and the "Excerpt"
 * field, the preview is sized to 98% of viewport height and 80% of width, and the full view merges
 * that preview. When "RenderHTML" is set, the HTML blob named by "BlobUID" is fetched, passed
 * through DOMPurify and shown in an iframe. Notion and Evernote imports get their own stylesheet,
 * and Notion blob markers are rewritten to download URLs. Otherwise the plain text goes through
 * FormatArticle, which escapes it and turns short lines into headings, and it is shown beside the
 * featured image when one is set.
 */
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using H5.Core;
using static H5.Core.dom;
using static H5.Core.es5;
using Mosaik.Components.Nodes;
using Tesserae;
using TNT;
using static Tesserae.UI;

namespace Mosaik.Components.Nodes
{
    class _WebPageRenderer: INodeRenderer
    {
        /// <summary>
        /// Matches markers of the form B{...} with exactly 22 letters or digits inside, 25
        /// characters in all. The global flag lets MatchAll find every marker.
        /// </summary>
        private static readonly RegExp _blobReplaceRegExp = new RegExp("B{[A-Za-z0-9]{22}}", "g");

        /// <summary>
        /// Also sets the pixel width of the featured-image pane.
        /// </summary>
        public const int EXCERPT_MAX_LENGTH = 300;

        public string NodeType => "_WebPage";
        public string DisplayName => T.t("Web Page");
        public string LabelField => _labelFieldStatic;

        public static string _labelFieldStatic => "Title";
        public string Color => "#424242";
        public string Icon => "browser";

        /// <summary>
        /// Upper bound used both by the h1 rule for the first line and by the h3 rule for the other
        /// lines.
        /// </summary>
        private const int _maxLengthOfSmallLine = 40;

        private static readonly Regex  _reFirstLine = new Regex(@"^.*$", RegexOptions.Multiline);
        /// <summary>
        /// Matches whole lines of 5 to 40 characters, line by line because of Multiline.
        /// </summary>
        private static readonly Regex _reSmallLines = new Regex($"^.{{5,{_maxLengthOfSmallLine}}}$", RegexOptions.Multiline);

        public CardContent CompactView(Node node)
        {
            return UI.CardContent(this.Header(node), 
                Tesserae.UI.TextBlock(node.GetString("Excerpt")).WS().Wrap()
                );
        }

        public static bool ShouldOpenRssPreviewInsteadOfNavigateTo(Node node)
        {
            // If this is an rss-imported node, don't navigate. Instead open a preview.
            // otherwise, open the url (so that login cookies can pass over)
            return node.GetString("Source").StartsWith("RSS") && !string.IsNullOrEmpty(node.GetString("TextContent"));
        }

        public async Task<CardContent> PreviewAsync(Node node, Parameters state)
        {
            return UI.CardContent(this.Header(node, null, null, true), await CreateViewAsync(node, state))
                .PreviewHeight(98.vh())
                .PreviewWidth(80.vw());
        }

        public async Task<IComponent> ViewAsync(Node node, Parameters state)
        {
            return (await PreviewAsync(node, state)).Merge();
        }

        private static string ReplaceBlobUIDsWithLinks(string html)
        {
            // Copies the text between matches and puts a blob URL in place of each marker.
            // Example: "xB{<22 chars>}y" has a match at index 1, so "x" is copied, the UID is read
            // from index 3, and i moves to 26, which leaves "y" for the final copy. With no
            // matches the whole string is copied unchanged.
            var matches = FrontEnd.Helpers.RegExpHelper.MatchAll(_blobReplaceRegExp, html);

            string res = "";
            int i = 0;
            foreach(var m in matches) {
                res += html.Substring(i, m.index - i);

                var uid = html.Substring(m.index + 2, 22);
                var req = Helpers.REQ.New("blob", "get", uid);

                // The desktop token is added to the URL only when the desktop API has one.
                if (API.Desktop.DesktopToken != null)
                    req.WithParameter("desktopToken", API.Desktop.DesktopToken);

                res += req.GetURL();
                i = m.index + 22 + 3;
            }
            res += html.Substring(i, html.Length - i);

            return res;
        }

        private async Task<IComponent> CreateViewAsync(Node node, Parameters state)
        {
                if(node.GetBool("RenderHTML"))
                {
                    var blob = await API.Blobs.GetStringAsync(node.GetUID128("BlobUID"));
                    // Sanitizing happens before any source-specific branch, so every iframe
                    // receives the cleaned HTML.
                    blob = await FrontEnd.DOMPurify.Sanitize(blob);

                    if (node.GetString("Source").StartsWith("Notion"))
                    {
                        // Only Notion content has its blob markers replaced; Evernote and other
                        // HTML go into the iframe as they are.
                        var htmlCopy = ReplaceBlobUIDsWithLinks(blob);
                        return Tesserae.UI.VStack().S<Stack>().ScrollY().Children(
                         UI.IFrameFromHTML(htmlCopy, "assets/css/curiosity-notion.css").S<IComponent>()
                          );
                    }
                    else if (node.GetString("Source").StartsWith("Evernote"))
                    {
                        return Tesserae.UI.VStack().S<Stack>().ScrollY().Children(
                         UI.IFrameFromHTML(blob, "assets/css/curiosity-evernote.css").S<IComponent>()
                          );
                    }

                    return Tesserae.UI.VStack().S<Stack>().ScrollY().Children(
                     UI.IFrameFromHTML(blob).S<IComponent>()
                      );
                }

                var textContent = node.GetString("TextContent");

                // Falls back to the excerpt when the text content is null, empty or whitespace.
                if (string.IsNullOrWhiteSpace(textContent))
                    textContent = node.GetString("Excerpt");

                if (string.IsNullOrWhiteSpace(node.GetString("FeaturedImage")))
                {
                    return Tesserae.UI.VStack().S<Stack>().Children(
                        Tesserae.UI.If(!string.IsNullOrWhiteSpace(node.GetString("Byline")),
                            Tesserae.UI.TextBlock(node.GetString("Byline"))
                         ),
                         Tesserae.UI.TextBlock(FormatArticle(textContent), true, true).WS().BreakSpaces().Height(100.px()).Grow().Scroll()
                        );
                }

                var featuredImage = node.GetString("FeaturedImage");

                var image= Tesserae.UI.Image(featuredImage);

                return Tesserae.UI.VStack().S<Stack>().Children(
                 Tesserae.UI.SplitView().S<SplitView>().NotResizable().LeftIsSmaller(EXCERPT_MAX_LENGTH.px())
                 .Left(image.Cover())
                 .Right(
                    Tesserae.UI.VStack().S<Stack>().PL(24).Children(
                        Tesserae.UI.If(!string.IsNullOrWhiteSpace(node.GetString("Byline")),
                            Tesserae.UI.TextBlock(node.GetString("Byline"))
                         ),
                         Tesserae.UI.TextBlock(FormatArticle(textContent), true, true).WS().BreakSpaces().Height(100.px()).Grow().Scroll()
                        )
                   )
                 );
        }

        internal static string FormatArticle(string plainTextContent)
        {
            // Escaping first means the heading tags added below are the only markup. Line lengths
            // are then measured on the escaped text, so "&" counts as five characters.
            var outHtmlContent = EscapeHtml(plainTextContent);

            // try to convert first line
            outHtmlContent = _reFirstLine.Replace(outHtmlContent, match => match.Value.Length > _maxLengthOfSmallLine ? match.Value : WrapInH1(match.Value), 1);

            // try to convert small lines with h3
            outHtmlContent = _reSmallLines.Replace(outHtmlContent, match => plainTextContent.StartsWith(match.Value) ? match.Value : WrapInH3(match.Value));

            return outHtmlContent;
        }

        internal static string EscapeHtml(string val)
        {
            // Setting textContent and reading innerHTML makes the browser encode characters such
            // as < and & as entities, so this needs a DOM document.
            var l = document.createElement("div");
            l.textContent = val;

            return l.innerHTML;
        }

        internal static string WrapInH1(string htmlTitle)
        {
            return "<h1 class='tss-fontweight-semibold tss-fontcolor-primary tss-fontsize-large'>" + htmlTitle + "</h1>";
        }

        internal static string WrapInH3(string htmlTitle)
        {
            return "<h3 class='tss-fontweight-semibold tss-fontcolor-primary tss-fontsize-small'>" + htmlTitle + "</h3>";
        }
    }
}
