using System;
using Mosaik.Schema;
using Tesserae;

namespace Mosaik.Helpers
{
    /// <summary>The text that names a node: the value of its type's label field.</summary>
    public static class Labels
    {
        /// <summary>Display name of a node type; set by App.Initialize.</summary>
        public static Func<string, string> DisplayNameGetter { get; set; }

        public static string Get(Node node, string labelField)
        {
            if (node is null) return null;
            var label = string.IsNullOrEmpty(labelField) ? null : node.GetString(labelField);
            if (string.IsNullOrWhiteSpace(label)) label = DisplayNameGetter?.Invoke(node.Type) ?? node.Type;
            return label;
        }

        /// <summary>A one-line label: the node's icon in its type color, then its label.</summary>
        public static IComponent TinyNodeLabel(Node node, INodeStyle style)
        {
            var color = style.Color;
            var icon = style.Icon;
            if (style is INodeCustomStyle custom)
            {
                color = custom.GetColor(node);
                icon = custom.GetIcon(node);
            }
            return Tesserae.UI.HStack().Children(
                Tesserae.UI.Icon(JS.FontAwesome.AppendStyle(icon)).Foreground(color),
                Tesserae.UI.TextBlock(Get(node, style.LabelField)).Ellipsis().Class("tiny-node-label").PL(8));
        }
    }
}
