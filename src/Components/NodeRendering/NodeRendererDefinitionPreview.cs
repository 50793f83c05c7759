/*
 * Renders a node rendering definition into cards for one node, either compact from the content
 * card or full from the content view, with the same header and footer-command path for both. An
 * instance built with tracking collects each item's HTML element through the customise callback
 * into a dictionary, and each render clears that dictionary first. The nested HighlightTracker
 * then outlines the element of one chosen item. The tracking-free instance is a single shared
 * object whose dictionary is null, so recording and highlighting do nothing. ViewAsync builds the
 * preview and merges it into a node card.
 */
using H5;
using static H5.Core.dom;
using MessagePack;
using Mosaik.FrontEnd.Desktop;
using Mosaik.Helpers.JS;
using Mosaik.Schema;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Tesserae;

namespace Mosaik.Components.NodeRendering
{
    public sealed class NodeRendererDefinitionPreview
    {
        public HighlightTracker IfTrackingRenderedItems { get; }

        /// <summary>
        /// Null when tracking is off, and every method checks for that before using it.
        /// </summary>
        private readonly Dictionary<INodeRendererItem, HTMLElement> _renderedElements = new Dictionary<INodeRendererItem, HTMLElement>();

        private NodeRendererDefinitionPreview(bool supportedRenderedItemTracking)
        {
            _renderedElements = supportedRenderedItemTracking ?
                new Dictionary<INodeRendererItem, HTMLElement>() :
                null;

            // The tracker is created even without tracking; its methods then return at once.
            IfTrackingRenderedItems = new HighlightTracker(this);
        }

        /// <summary>
        /// Each call gives a fresh instance with its own dictionary, so callers never share
        /// recorded elements.
        /// </summary>
        public static NodeRendererDefinitionPreview GetWithRenderedItemTracking() => new NodeRendererDefinitionPreview(true);
        public static NodeRendererDefinitionPreview WithoutRenderedItemTracking { get; } = new NodeRendererDefinitionPreview(false);

        public sealed class HighlightTracker
        {
            private readonly NodeRendererDefinitionPreview _relatedTo;

            public HighlightTracker(NodeRendererDefinitionPreview relatedTo) 
                => _relatedTo = relatedTo ?? throw new ArgumentNullException(nameof(relatedTo));

            public void Highlight(INodeRendererItem item)
            {
                if (_relatedTo._renderedElements == null)
                    return;

                // Highlighting is exclusive: the matching element gets the outline and every other
                // recorded element loses its outline.
                foreach (var renderedElement in _relatedTo._renderedElements)
                {
                    if (renderedElement.Key == item)
                        HighlightElement(renderedElement.Value);
                    else
                        RemoveHighlightFromElement(renderedElement.Value);
                }
            }

            public void RemoveHighlight(INodeRendererItem item)
            {
                if (_relatedTo._renderedElements == null)
                    return;

                // Only this item's outline is cleared; other elements keep theirs.
                if (_relatedTo._renderedElements.TryGetValue(item, out var element))
                    RemoveHighlightFromElement(element);
            }

            private static void HighlightElement(HTMLElement el)
            {
                el.style.outline = "2px solid var(--tss-secondary-foreground-color)";
                // A negative offset equal to the outline width draws the outline inside the
                // element's box.
                el.style.outlineOffset = "-2px";
            }

            private static void RemoveHighlightFromElement(HTMLElement el)
            {
                // Empty strings remove the inline values, so any outline set by a stylesheet
                // applies again.
                el.style.outline = "";
                el.style.outlineOffset = "";
            }
        }

        public CardContent CompactView(NodeRendererDefinition definition, Schema.Node node)
        {
            // Clearing first means the dictionary only holds elements from the latest render.
            _renderedElements?.Clear();

            var style = NodeRenderer.GetStyle(node.Type);

            return Mosaik.UI.CardContent(
                CreateHeader(style, node, definition.Header),
                RenderItem(definition.ContentCard, node, RenderingLocationOption.CardBody)
            ).WithExtraCommands(CreateCommands(definition.FooterCommands, node));
        }

        public Task<CardContent> PreviewAsync(NodeRendererDefinition definition, Schema.Node node, Parameters parameters)
        {
            _renderedElements?.Clear();

            var style = NodeRenderer.GetStyle(node.Type);

            var content = Mosaik.UI.CardContent(
                CreateHeader(style, node, definition.Header),
                RenderItem(definition.ContentView, node, renderingOn: RenderingLocationOption.NodeViewer)
            )
            .WithExtraCommands(CreateCommands(definition.FooterCommands, node));

            if (definition.NodeRendererSettings?.IsLargePreview == true)
            {
                // This sizes the preview to 80% of the viewport height and 80% of its width.
                content.PreviewHeight(80.vh()).PreviewWidth(80.vw());
            }

            return Task.FromResult(content);
        }

        private CommandDefinition[] CreateCommands(FooterCommands footerCommands, Schema.Node node)
        {
            // Only LinkContent entries whose field is non-blank on this node become commands. The
            // index i counts only the kept links, so the keys run l+0, l+1 and so on. The URL is
            // read from the node again when the command is clicked.
            if (footerCommands.AdditionalCommands == null)
                return null;

            return footerCommands
                .AdditionalCommands.Select(fc => fc as LinkContent)
                .Where(fc =>
                    fc != null &&
                    !string.IsNullOrWhiteSpace(node.GetString(fc.FieldName))
                )
                .Select((fc, i) => new CommandDefinition(
                    name: fc.Name,
                    to: $"l+{i}",
                    icon: UIcons.ShareSquare,
                    onClick: () => ElectronBridge.OpenNewWindow(node.GetString(fc.FieldName), true)
                    ))
                .ToArray();
        }

        public async Task<NodeCard> ViewAsync(NodeRendererDefinition definition, Schema.Node node, Parameters state)
        {
            return (await PreviewAsync(definition, node, state)).Merge();
        }

        private Header CreateHeader(INodeStyle style, Schema.Node node, IHeaderItem[] headerItems)
        {
            // The top-left slot shows the node type's icon followed by the header items, or
            // nothing when there are no header items.
            return Mosaik.UI.Header(style, node, TopLeftComponent(), null, false, null);

            IComponent TopLeftComponent()
            {
                if (headerItems == null || headerItems.Length == 0)
                    return null;

                // An empty-text button shows the style's icon in the style's color, with the
                // type's display name as its tooltip.
                var icon = Tesserae.UI.Button("")
                     .Tooltip(style.DisplayName)
                     .TextLeft()
                     .SetIcon(FontAwesome.AppendStyle(style.Icon), color: style.Color)
                     .NoPadding().NoMargin().NoMinSize();

                icon.MR(8);

                // Header items render with the Node location, which makes their text blocks
                // primary and semibold, and each item gets right padding.
                return Tesserae.UI
                            .HStack()
                            .WS()
                            .AlignItemsCenter()
                            .Children(new[] { icon }.Concat(headerItems.Select(item => RenderItem(item, node, RenderingLocationOption.Node).PR(8))));
            }
        }

        private IComponent RenderItem(INodeRendererItem item, Schema.Node node, RenderingLocationOption renderingOn)
        {
            // A missing item becomes an empty full-width placeholder and is never recorded, so it
            // can't be highlighted.
            if (item == null)
                return Tesserae.UI.Raw().WS();

            // RecordRenderedItem is passed as the customise callback, so each item that invokes
            // the callback records its component.
            return item.Render(node, renderingOn, RecordRenderedItem);
        }

        private void RecordRenderedItem(INodeRendererItem item, IComponent renderedItem)
        {
            if (_renderedElements == null)
                return;

            // the rendered content is not readily accessible - you just get a bunch of components
            // so we render it again, just to get a reference to the HTMLElement

            // this gives us the means to add/remove a style to the component to indicate to the designer
            // where the changes you are making will be represented

            _renderedElements[item] = renderedItem.Render();
        }
    }
}
