/*
 * Renders _Calendar nodes as a card whose header holds a title taken from the Name|Description
 * label fields. The preview adds a vertical list of six calendar fields, each an inline label with
 * its string value, and the full view reuses the preview card merged into one component.
 * CreateTitle is internal and static, so it can build the same title without an instance of this
 * renderer.
 */
using Mosaik.API;
using Mosaik.Schema;
using System;
using System.Text;
using System.Threading.Tasks;
using Tesserae;
using static Tesserae.UI;

namespace Mosaik.Components.Nodes
{
    internal sealed class _CalendarRenderer : Mosaik.Components.NodeRendering.INodeRenderer
    {
        const string ContentTabName = "Content";
        static NodeRendering.NodeRendererDefinition _contactNodeRenderer;

        public string NodeType => "_Calendar";

        public string DisplayName => TNT.T.t("Calendar");

        public string LabelField => _labelField;

        /// <summary>
        /// Static so the static CreateTitle can use it; LabelField returns the same value.
        /// </summary>
        internal static string _labelField => "Name|Description";

        public string Color => "#6eb89d";

        public string Icon => "calendar";
        public CardContent CompactView(Node node)
        {
            var header = Mosaik.UI.Header(
                this,
                node,
                CreateTitle(node).WS());

            return Mosaik.UI.CardContent(header);
        }

        Component CreateFooter(Node node)
        {
            return Tesserae.UI.Empty();
        }

        public async Task<CardContent> PreviewAsync(Node node, Parameters state)
        {
            var header = Mosaik.UI.Header(this, node, CreateTitle(node).WS());
            return Mosaik.UI.CardContent(header, CreateView(node))
                .PreviewHeight(80.vh())
                .PreviewWidth(80.vw());
        }

        /// <summary>
        /// Reads each field once by name and shows it under a fixed label text that, unlike
        /// DisplayName, is not passed through TNT.T.t.
        /// </summary>
        static Component CreateView(Node node)
        {
            string @identifierValue = node.GetString("Identifier");
            string @summaryValue = node.GetString("Summary");
            string @descriptionValue = node.GetString("Description");
            string @defaultTimeZoneValue = node.GetString("DefaultTimeZone");
            string @locationValue = node.GetString("Location");
            string @sourceValue = node.GetString("Source");

            var frame = VStack().WS().Children(
                UI.Label("Identifier")
                    .Inline()
                    .AutoWidth()
                    .SetContent(
                        TextBlock(@identifierValue)),

                UI.Label("Summary")
                    .Inline()
                    .AutoWidth()
                    .SetContent(
                        TextBlock(@summaryValue)),

                UI.Label("Description")
                    .Inline()
                    .AutoWidth()
                    .SetContent(
                        TextBlock(@descriptionValue)),

                UI.Label("DefaultTimeZone")
                    .Inline()
                    .AutoWidth()
                    .SetContent(
                        TextBlock(@defaultTimeZoneValue)),

                UI.Label("Location")
                    .Inline()
                    .AutoWidth()
                    .SetContent(
                        TextBlock(@locationValue)),

                UI.Label("Source")
                    .Inline()
                    .AutoWidth()
                    .SetContent(
                        TextBlock(@sourceValue))
            );

            return frame;
        }

        public async Task<Component> ViewAsync(Node node, Parameters state)
        {
            // The full view is built from the preview card, so both share header and content;
            // PreviewAsync must complete before Merge can run on its result.
            return (await PreviewAsync(node, state)).Merge();
        }

        internal static Component CreateTitle(Node node)
        {
            // The label text comes from Labels.Get with the node and the label field list, shown
            // in primary style and cut with an ellipsis when too long.
            var name = TextBlock(Mosaik.Helpers.Labels.Get(node, _labelField)).Primary().Ellipsis().PL(8);
            return HStack().AlignItemsCenter().Children(
                name);
        }
        public static string FirstDayOfWeekKey => "FirstDayOfWeek";
    }
}
