/*
 * Renders _CRMTask nodes as a header-only compact card, plus a preview and a full view that share
 * one layout. The left column stacks a property list, grouped by the source encoded in each
 * property key, above the task's HTML body. The right column lists nodes linked by outgoing
 * _IsRelated edges and collapses when there are none. Property values are formatted by their
 * JavaScript type, and the body is sanitized asynchronously before it appears.
 */
using H5;
using Mosaik.API;
using Mosaik.Schema;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Tesserae;
using static H5.Core.es5;
using static Tesserae.UI;

namespace Mosaik.Components.Nodes
{
    internal sealed class _CRMTaskRenderer : Mosaik.Components.NodeRendering.INodeRenderer
    {
        const string LabelFieldStatic = "DisplayName|Url";

        public string NodeType => "_CRMTask";

        public string DisplayName => TNT.T.t("Task");

        public string LabelField => LabelFieldStatic;

        public string Color => "#f65c25";

        public string Icon => "check";
        public CardContent CompactView(Node node)
        {
            var header = Mosaik.UI.Header(
                this,
                node);

            // The compact card carries only the header, with an empty body.
            return Mosaik.UI.CardContent(header, UI.Empty());
        }

        public async Task<CardContent> PreviewAsync(Node node, Parameters state)
        {
            var header = Mosaik.UI.Header(this, node);
            return Mosaik.UI.CardContent(header, CreateView(node))
                .PreviewHeight(80.vh())
                .PreviewWidth(80.vw());
        }

        public Task<Component> ViewAsync(Node node, Parameters parameters)
        {
            return Task.FromResult(CreateView(node));
        }

        private Component CreateView(Node node)
        {
            var relatedStack = VStack();

            relatedStack.Add(
                UI.HorizontalSeparator(
                    UI.TextBlock(TNT.T.t("Related")))
                    .Left());

            // The search text is empty, so the target query alone decides the results; when it
            // finds nothing, the related column and its separator collapse together.
            var relatedSearchArea = Mosaik.UI.SearchArea(allowPreview: true)
                .NoFacets()
                .NoSearchBox()
                .Renderer(r => r
                    .WithPosition(SearchAreaPosition.Right)
                    .WithNoResultsMessage(_ =>
                {
                    relatedStack.Collapse();
                    return UI.Empty();
                }))
                .SearchFor(new SearchRequest("")
                    .WithTargetQuery(
                        Query.StartAt(node.UID).Out(null, "_IsRelated").TakeAll()));

            relatedStack.Add(relatedSearchArea.H(100).Grow());

            // Properties and body share the growing left column, while the related column stays
            // between 300px and 600px wide.
            return HStack().Children(
                VStack()
                    .Children(
                        CreateProperties(node),
                        CreateBodyView(node))
                    .W(100).Grow(),
                relatedStack.HS().MaxWidth(600.px()).MinWidth(300.px())
            );
        }

        static Component CreateBodyView(Node node)
        {
            var body = node.GetString("HTMLBody");

            // A null, empty or whitespace-only HTMLBody gives an empty component, so no sanitizing
            // is started.
            if (String.IsNullOrWhiteSpace(body))
                return UI.Empty();

            // The body is sanitized, then rendered as HTML with line breaks preserved.
            return Defer(async () => UI.TextBlock(await FrontEnd.DOMPurify.Sanitize(body), breakHTML: true, breakLines: true).WS().BreakSpaces().H(100)).WS().H(100);
        }

        static Component CreateProperties(Node node)
        {
            Stack stack = UI.VStack();

            dynamic properties = node.UnsafeGetAs<dynamic>("Properties");

            string[] keys = H5.Core.Object.getOwnPropertyNames(properties);

            var p = keys
                .Where(k => Mosaik.CurrentUser.IsAdmin ||
                            !k.Contains('\u001F'))
                .Select(k => (Key: k, Split: k.Split(new char[] { '§', '\u001F' }, 2)))
                .OrderBy(k => k.Split.FirstOrDefault())
                .ToArray();

            string currentSource = null;
            foreach (var (key, f) in p)
            {
                var source = f.FirstOrDefault();
                var label = f.Skip(1).FirstOrDefault();

                string value;
                // The switch is on the JavaScript typeof; null reports "object" and is written as
                // "null", and undefined takes the default branch, giving an empty string. Objects
                // are written as JSON indented by two spaces.
                string type = Script.TypeOf(properties[key]);
                switch (type)
                {
                    case "boolean":
                    case "number":
                    case "bigint":
                        value = Script.Write<string>("{0}.toString()", properties[key]);
                        break;
                    case "string":
                        value = properties[key];
                        break;
                    case "object":
                    case "symbol":
                    case "function":
                        value = JSON.stringify((object)properties[key], (k, v) => v, 2);
                        break;
                    default:
                        value = "";
                        break;
                }

                // Because currentSource starts as null, the first key always opens a source
                // header, and later ones do so only when the source changes.
                if (source != currentSource)
                {
                    SourceDisplayData sourceDisplay = Sources.GetSourceDisplay(source);
                    stack.Add(UI.HorizontalSeparator(
                                    UI.HStack().Children(
                                        sourceDisplay.IconOrImageCompoinent().AlignCenter().H(24).W(24),
                                        UI.TextBlock(sourceDisplay.DisplayName).PL(8)))
                              .Left());
                    currentSource = source;
                }

                stack.Add(UI.Label(label).Inline().AutoWidth().SetContent(UI.TextBlock(value).BreakSpaces().S()));
            }

            return stack;
        }
    }
}
