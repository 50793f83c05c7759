// Stand-in for the Tesserae UI library: the CSS class of an interface icon, e.g. "fi fi-rr-angle-left".
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Tesserae
{
    public static class UIconsExtensions
    {
        // Names whose glyph has another name in the font.
        private static readonly Dictionary<string, string> Synonyms = new Dictionary<string, string>
        {
            ["accounts"] = "users-alt", ["add-symbol"] = "add", ["add-puzzle-1"] = "puzzle-alt", ["apply"] = "check",
            ["arrow-alt"] = "arrow-small-right", ["back"] = "arrow-small-left", ["backward"] = "rewind",
            ["battery-0"] = "battery-empty", ["bot"] = "robot", ["checked"] = "check", ["circle-info"] = "info",
            ["clear"] = "cross-small", ["clock-circle"] = "clock", ["close-circle"] = "cross-circle", ["cloud-database"] = "database", ["code"] = "code-simple",
            ["cog"] = "settings", ["collaborator"] = "user-add", ["color"] = "palette", ["comment-pencil"] = "comment-pen",
            ["configure"] = "settings-sliders", ["connect-plug-3"] = "plug-connection", ["delete-red"] = "trash",
            ["earth"] = "earth-americas", ["edit-pencil"] = "pencil", ["email-at"] = "at", ["face-meh"] = "meh",
            ["face-smile"] = "smile", ["file-add"] = "add-document", ["chevron-down"] = "angle-small-down",
            ["gear"] = "settings", ["global"] = "globe", ["login"] = "sign-in-alt", ["sign-in"] = "sign-in-alt",
            ["long-arrow-right"] = "arrow-right", ["magnifier"] = "search", ["maximize"] = "expand", ["angle-square-expand"] = "expand", ["minimize"] = "compress",
            ["merge"] = "code-merge", ["new-mail"] = "envelope-plus", ["open-in-new"] = "arrow-up-right-from-square",
            ["paperclip"] = "clip", ["phone"] = "phone-call", ["plus-circle"] = "add", ["quote"] = "quote-right",
            ["remove"] = "cross-small", ["send"] = "paper-plane", ["share-alt"] = "share", ["sync"] = "refresh",
            ["tag"] = "tags", ["thumbs-up"] = "social-network", ["warning"] = "triangle-warning", ["xmark-small"] = "cross-small",
            ["xmark"] = "cross-small", ["square-xmark"] = "square-x", ["square-check"] = "checkbox", ["settings-2"] = "settings",
            ["settings-complete"] = "settings", ["settings-cog"] = "settings", ["speedometer"] = "dashboard", ["profile"] = "user",
            ["user-friends"] = "users-alt", ["user-remove"] = "remove-user", ["zoom-minus"] = "zoom-out", ["zoom-plus"] = "zoom-in",
            ["repeat"] = "refresh", ["text-font"] = "text", ["text-size-large"] = "text-size", ["playback-stop"] = "stop",
            ["arrow-turn-left"] = "undo-alt", ["arrows-small"] = "arrows", ["broadcast-2"] = "broadcast-tower", ["envelope-forward"] = "share",
            ["family-duplicate"] = "duplicate", ["file-ppt"] = "file-powerpoint", ["filter-list-x"] = "filter-list", ["link-copy"] = "copy",
            ["list-ol"] = "list", ["list-ul"] = "list", ["magic-wand-sparkles"] = "magic-wand", ["magic-wand-sparkles-cross"] = "magic-wand",
            ["paper-plane-top-sheet"] = "paper-plane-top", ["resize-width"] = "arrows-h", ["screen-capture"] = "camera", ["sidebar-close"] = "sidebar-flip", ["sidebar-open"] = "sidebar",
            ["sidebar-left"] = "sidebar", ["sidebar-left-all"] = "sidebar", ["square-rounded"] = "square", ["square-close"] = "square-x",
            ["ticket-simple"] = "ticket-alt", ["unlink"] = "link-slash", ["wrap-text"] = "text-width", ["xmark-small-light"] = "cross-small",
            ["block-search"] = "search", ["subfolder-search"] = "search", ["user-add-head-2"] = "user-add", ["lock-minus-design"] = "lock-alt",
            ["check-design-tick"] = "check-double", ["aw"] = "arrow-small-left", ["ar"] = "arrow-small-right", ["calendar-circle"] = "calendar-clock", ["frequency"] = "hourglass", ["keybinds"] = "keyboard-brightness", ["px"] = "admin",
        };

        // Pascal or snake names become the font's kebab names ("AngleLeft" -> "angle-left"); a leading
        // "fi"/"rr"/"br"/"sr" in the name picks the weight, as in "fi_br_refresh".
        public static string ToClassName(this UIcons icon, UIconsWeight weight = UIconsWeight.Regular)
        {
            var name = icon.ToString();
            var sb = new StringBuilder();
            for (int i = 0; i < name.Length; i++)
            {
                var c = name[i];
                var prev = i > 0 ? name[i - 1] : '_';
                if (c == '_') { sb.Append('-'); continue; }
                if ((char.IsUpper(c) && (char.IsLower(prev) || char.IsDigit(prev))) || (char.IsDigit(c) && char.IsLetter(prev))) sb.Append('-');
                sb.Append(char.ToLowerInvariant(c));
            }
            var parts = new List<string>(sb.ToString().Trim('-').Split('-'));
            if (parts.Count > 1 && parts[0] == "fi") parts.RemoveAt(0);
            var prefix = weight switch { UIconsWeight.Bold => "br", UIconsWeight.Solid => "sr", _ => "rr" };
            if (parts.Count > 1 && (parts[0] == "rr" || parts[0] == "br" || parts[0] == "sr" || parts[0] == "fr"))
            {
                prefix = parts[0] == "fr" ? "rr" : parts[0];
                parts.RemoveAt(0);
            }
            var kebab = string.Join("-", parts);
            if (Synonyms.TryGetValue(kebab, out var other)) kebab = other;
            return $"fi fi-{prefix}-{kebab}";
        }

        // In class lists built as $"{UIcons.X} more-classes" the icon stands as its enum name (the
        // toolchain wrote an icon's class there), upper-case or snake ("fi_rr_plus"); such a name
        // becomes the icon's class. A font class named by another name of its glyph
        // ("fi-rr-sidebar-open") becomes the font's name for it.
        public static string WithIconClasses(string classes) => classes == null ? null : string.Join(" ",
            classes.Split(' ', System.StringSplitOptions.RemoveEmptyEntries).Select(c => (char.IsUpper(c[0]) || c.Contains('_')) && System.Enum.TryParse<UIcons>(c, out var icon) ? icon.ToClassName() : FontClass(c)));

        private static string FontClass(string c) =>
            c.Length > 6 && c.StartsWith("fi-") && c[5] == '-' && Synonyms.TryGetValue(c.Substring(6), out var other) ? c.Substring(0, 6) + other : c;
    }
}
