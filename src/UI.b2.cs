using System;
using System.Linq;
using Tesserae;

namespace Mosaik
{
    public static partial class UI
    {
        /// <summary>A hub page titled with a link to href, whose home is the start page.</summary>
        public static SectionStack HubStack(string title, string href) => HubStack(title, href, "#/");

        /// <summary>A hub page with one extra item in its title row (may be null) and the given title commands.</summary>
        public static SectionStack HubStack(string title, string href, string homeHref, IComponent extraItem, IComponent titleCommand, params IComponent[] moreTitleCommands)
            => HubStack(title, href, homeHref,
                extraItem is null ? null : new[] { extraItem },
                new[] { titleCommand }.Concat(moreTitleCommands ?? Array.Empty<IComponent>()).Where(c => c != null).ToArray());
    }
}
