/*
 * Renders _CRMDeal nodes as a header-only compact card, plus a viewport-sized preview and a full
 * view that share one layout built by CreateView. That layout puts a property list on the left and
 * a column of related nodes on the right. The property list comes from the node's dynamic
 * Properties object: each key is split into a source and a label, keys are grouped under one
 * header per source, and each value becomes text according to its JavaScript type.
 */
using H5;
using Mosaik.API;
using Mosaik.Schema;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Tesserae;
using static H5.Core.es5;
using static Tesserae.UI;

namespace Mosaik.Components.Nodes
{
    internal sealed class _CRMDealRenderer : Mosaik.Components.NodeRendering.INodeRenderer
    {
        const string LabelFieldStatic = "DisplayName|Url";

        public string NodeType => "_CRMDeal";

        public string DisplayName => TNT.T.t("Deal");

        public string LabelField => LabelFieldStatic;

        public string Color => "#ff5c35";

        public string Icon => "crown";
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

        Component CreateView(Node node)
        {
            var relatedStack = VStack();

            relatedStack.Add(
                UI.HorizontalSeparator(
                    UI.TextBlock(TNT.T.t("Related")))
                    .Left());

            // The search text is empty, so results come only from the target query: nodes reached
            // from this node over outgoing _IsRelated edges. With no results, the whole related
            // column, separator included, collapses instead of showing a message.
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

            return HStack().Children(
                CreateProperties(node).W(100).Grow(),
                relatedStack.HS().MinWidth(300.px()).MaxWidth(600.px())
            );
        }

        Component CreateProperties(Node node)
        {
            Stack stack = UI.VStack();

            dynamic properties = node.UnsafeGetAs<dynamic>("Properties");

            // Own property names only, so inherited properties are never listed.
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
                // A null value has typeof "object" and so is written as "null" by JSON.stringify,
                // while undefined falls to the default branch and becomes an empty string.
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

                // A header is added only when the source changes; since currentSource starts as
                // null, the first key always gets one.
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
