using System.Linq;
using H5;

namespace Mosaik.Helpers.JS
{
    /// <summary>Font Awesome icon names as the code stores them ("user", "tag") and the classes that draw them.</summary>
    public static class FontAwesome
    {
        /// <summary>Adds the icon style to a bare icon name: "user" becomes "fal fa-user"; a full class list is kept.</summary>
        public static string AppendStyle(this string icon)
        {
            if (string.IsNullOrWhiteSpace(icon)) return icon;
            icon = icon.Trim();
            if (icon.Contains(' ') || icon.StartsWith("fa-") || icon.StartsWith("fi-") || icon.StartsWith("ec ")) return icon;
            return "fal fa-" + icon;
        }

        /// <summary>The glyph the icon font draws for the icon (for text on a canvas); empty when the font has none.</summary>
        public static string GetUnicode(string icon)
        {
            return Script.Write<string>(@"(function(cls) {
                const i = document.createElement('i');
                i.className = cls;
                i.style.position = 'absolute'; i.style.visibility = 'hidden';
                document.body.appendChild(i);
                let c = getComputedStyle(i, '::before').content || '';
                i.remove();
                if (c === 'none' || c === 'normal') return '';
                return c.replace(/^[""']|[""']$/g, '');
            })({0})", AppendStyle(icon) ?? "");
        }

        /// <summary>Every icon name the page's Font Awesome stylesheet defines, sorted.</summary>
        public static string[] GetPossibleIcons()
        {
            var names = Script.Write<string[]>(@"(function() {
                const found = new Set();
                for (const sheet of Array.from(document.styleSheets)) {
                    let rules;
                    try { rules = sheet.cssRules; } catch (e) { continue; }
                    for (const r of Array.from(rules || [])) {
                        const sel = r.selectorText;
                        if (!sel) continue;
                        for (const m of sel.matchAll(/\.fa-([a-z0-9-]+)::?before/g)) found.add(m[1]);
                    }
                }
                return Array.from(found);
            })()") ?? new string[0];
            return names.OrderBy(n => n).ToArray();
        }
    }
}
