using System;
using Mosaik.Schema;
using Document = Mosaik.Schema.Document;
using static H5.Core.dom;

namespace Mosaik.Helpers
{
    /// <summary>Renders a document's text into the page: a short preview or the whole text in paragraphs.</summary>
    public static class Documents
    {
        /// <summary>The first <paramref name="limit"/> characters on one flowing block, cut at a word with "…".</summary>
        public static HTMLElement FastRender(Document doc, Action<EntityClickEvent> onClick = null, int limit = 250, Func<string, bool> isEntityHidden = null, bool scrollable = false)
        {
            var div = (HTMLElement)document.createElement("div");
            div.className = "document-fast-render";
            div.textContent = Shorten(Normalize(doc?.Value), limit);
            if (scrollable) div.setAttribute("style", "overflow-y: auto; max-height: 100%;");
            return div;
        }

        /// <summary>The whole text, one paragraph per block separated by blank lines, line breaks kept.</summary>
        public static HTMLElement Render(Document doc, Action<EntityClickEvent> onClick = null, Func<string, bool> isEntityHidden = null)
        {
            var div = (HTMLElement)document.createElement("div");
            div.className = "document-render";
            var text = (doc?.Value ?? "").Replace("\r\n", "\n");
            foreach (var block in text.Split(new[] { "\n\n" }, StringSplitOptions.RemoveEmptyEntries))
            {
                if (string.IsNullOrWhiteSpace(block)) continue;
                var p = (HTMLElement)document.createElement("p");
                p.setAttribute("style", "white-space: pre-wrap;");
                p.textContent = block.Trim('\n');
                div.appendChild(p);
            }
            return div;
        }

        internal static string Normalize(string text)
            => string.Join(" ", (text ?? "").Split(new[] { ' ', '\n', '\r', '\t' }, StringSplitOptions.RemoveEmptyEntries));

        internal static string Shorten(string text, int limit)
        {
            if (limit <= 0 || text.Length <= limit) return text;
            var cut = text.LastIndexOf(' ', limit);
            return text.Substring(0, cut > limit / 2 ? cut : limit) + "…";
        }
    }
}
