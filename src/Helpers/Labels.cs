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
            // The label field may list fall-backs ("A|B"); a part may name a field inside an object field ("Metadata.Name").
            string label = null;
            foreach (var field in (labelField ?? "").Split('|'))
            {
                var dot = field.IndexOf('.');
                label = dot < 0 ? node.GetString(field)
                    : node.UnsafeTryGetAs<Newtonsoft.Json.Linq.JObject>(field.Substring(0, dot), out var obj) ? obj.SelectToken(field.Substring(dot + 1))?.ToString() : null;
                if (!string.IsNullOrWhiteSpace(label)) break;
            }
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
