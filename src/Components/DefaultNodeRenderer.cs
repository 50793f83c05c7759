/*
 * Turns a node into a card. It either hands off to a custom renderer definition cached per node
 * type in SchemaManager.CustomNodeRenderers, or builds a default header and body. The constructor
 * takes display name, label field, icon, colour, shortcuts and chat fields from the schema's node
 * style when one exists, and otherwise from its arguments and fixed defaults. Without a custom
 * renderer, single-field types that appear in NLP linking get a pivot of outgoing neighbours,
 * while other types get a list of their fields. The static CacheRenderer and
 * ClearCachedCustomRenderer maintain the per-type cache that all instances share.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Mosaik.Components.NodeRendering;
using H5;
using Mosaik.Helpers;
using Mosaik.Schema;
using Mosaik.Views;
using Tesserae;
using TNT;
using static TNT.T;
using static Tesserae.UI;

namespace Mosaik.Components
{
    public sealed class DefaultNodeRenderer : INodeRenderer, INodeStyle, INodeStyleWithShortcuts, INodeStyleWithChat
    {
        /// <summary>
        /// Shared by all instances. A type listed here gets no custom renderer, even when a
        /// definition is cached for it.
        /// </summary>
        private static readonly HashSet<string> _nodesWithoutCustomRenderer = new HashSet<string>();

        /// <summary>
        /// Removes the type from both the cache and the negative set, so the next render looks the
        /// renderer up again. It also resets the helper's definition when the helper reports a
        /// customisation for the type.
        /// </summary>
        public static void ClearCachedCustomRenderer(string nodeType)
        {
            SchemaManager.CustomNodeRenderers.Remove(nodeType);
            _nodesWithoutCustomRenderer.Remove(nodeType);
            if (FrontEnd.Components.Nodes.CustomRendererHelper.HasCustomizedRenderer(nodeType))
            {
                FrontEnd.Components.Nodes.CustomRendererHelper.ResetDefinition(nodeType);
            }
        }

        public DefaultNodeRenderer(string nodeType, string displayName, string labelField)
        {
            NodeType = nodeType;

            if (SchemaManager.TryGetNodeStyle(nodeType, out var labelling))
            {
                DisplayName = labelling.DisplayName ?? displayName;
                LabelField = labelling.LabelField ?? labelField;
                Icon = labelling.Icon ?? "circle";
                // Each style value falls back separately. A style with no colour still gets the
                // darker colour derived from the node type.
                Color = labelling.Color ?? Colors.DarkerFor(nodeType);
                // Shortcuts and ChatFields have no fallback and stay null when the style leaves
                // them out.
                Shortcuts = labelling.Shortcuts;
                ChatFields = labelling.ChatFields;
            }
            else
            {
                DisplayName = displayName;
                LabelField = labelField;
                Icon = "circle";
                Color = Colors.DarkerFor(nodeType);
                Shortcuts = null;
                ChatFields = null;
            }
        }

        public string NodeType { get; }
        public string DisplayName { get; }
        public string LabelField { get; }
        public string Color { get; }
        public string Icon { get; }
        public string[] Shortcuts { get; }
        public string[] ChatFields { get; }

        public CardContent CompactView(Node node)
        {
            var customRenderer = GetCustomRendererIfAny();
            if (customRenderer != null)
                return NodeRendererDefinitionPreview.WithoutRenderedItemTracking.CompactView(customRenderer, node);

            return new CardContent(GetHeader(node), CreateStandardBodyForNonCustomisedNode(node));
        }

        public async Task<CardContent> PreviewAsync(Node node, Tesserae.Parameters state)
        {
            var custom = GetCustomRendererIfAny();
            if (custom != null)
            {
                return await NodeRendererDefinitionPreview.WithoutRenderedItemTracking.PreviewAsync(custom, node, state);
            }

            // Reached only when no custom renderer exists, so the NLP API is not called for
            // custom-rendered types.
            var treatAsEntityNode = await IsNodePartOfAnEntity();

            return new CardContent(GetHeader(node), treatAsEntityNode
                                        ? CreateForSearchingRelatedItemsForEntityNode(node)
                                        : CreateStandardBodyForNonCustomisedNode(node));

            async Task<bool> IsNodePartOfAnEntity()
            {
                // A type with two fields returns false here without calling the API. A
                // single-field type qualifies only if some linking entry names it.
                if (!SchemaManager.TryGetNodeSchema(node.Type, out var schema) || schema.Fields.Length != 1) return false;

                var allNodeLinking = await API.NLP.GetAllLinking();
                return allNodeLinking.Any(l => l.NodeType == node.Type);
            }
        }

        public async Task<Tesserae.IComponent> ViewAsync(Node node, Tesserae.Parameters state)
        {
            var custom = GetCustomRendererIfAny();
            if (custom != null)
            {
                return await NodeRendererDefinitionPreview.WithoutRenderedItemTracking.ViewAsync(custom, node, state);
            }

            // Without a custom renderer, the full view is the preview's header and body merged
            // into one component.
            return (await PreviewAsync(node, state)).Merge();
        }

        private Header GetHeader(Node node)
        {
            return new Header(this, node);
        }

        private NodeRendererDefinition GetCustomRendererIfAny()
        {
            // The negative set is checked before the cache, so an entry in it hides any cached
            // definition.
            if (_nodesWithoutCustomRenderer.Contains(NodeType)) return null;
            if (SchemaManager.CustomNodeRenderers.TryGetValue(NodeType, out var value)) return value;

            return null;
        }

        public static void CacheRenderer(string nodeType, NodeRendererDefinition nodeRendererDefinition)
        {
            SchemaManager.CustomNodeRenderers[nodeType] = nodeRendererDefinition;
        }

        private Tesserae.IComponent CreateStandardBodyForNonCustomisedNode(Node node)
        {
            // The label is the first label field that has a usable value. It is left out of the
            // body below.
            var actualLabel = this.GetLabelFields().FirstOrDefault(f => GetString(f) != null);

            var fields = UI.Stack();
            // Walks the node's own properties, skipping UID, Type, Timestamp, the chosen label and
            // properties with no usable value.
            foreach (var f in object.GetOwnPropertyNames(node))
            {
                if (f == "UID" || f == "Type" || f == "Timestamp" || f == actualLabel)
                {
                    continue;
                }

                var content = GetString(f);
                if (content == null)
                {
                    continue;
                }

                var label = UI.Label($"{f.InsertSpaceBeforeUpperCase()}:").SetContent(UI.TextBlock(content).PL(8));
                // Values under 100 characters sit inline beside their label; longer ones are
                // placed below it.
                if (content.Length < 100)
                {
                    label.Inline();
                }
                fields.Add(label);
            }

            return fields;

            string GetString(string propertyName)
            {
                var prop = node[propertyName];
                // A string array is joined with newlines, so an empty array gives an empty string
                // that is still shown. Whitespace-only strings and values of other types return
                // null and are skipped.
                if (prop is string[] sArr) return string.Join("\n", sArr);
                if (prop is string str && !string.IsNullOrWhiteSpace(str)) return str;

                return null;
            }
        }

        private static Tesserae.IComponent CreateForSearchingRelatedItemsForEntityNode(Node node)
        {
            return UI.Stack().S()
                .Children(
                    UI.Pivot().Height(100.px()).Grow()
                        .Pivot("related",
                            header: () => UI.Label(t("Related")),
                            content: () => new Neighbors(GetNeighbors).S()));

            // Passed to Neighbors as a delegate; it queries the UIDs of all nodes reached by
            // outgoing edges from this node.
            Task<UIDResults> GetNeighbors() => API.Query.StartAt(node.UID).Out().TakeAll().GetUIDsAsync();
        }
    }
}
