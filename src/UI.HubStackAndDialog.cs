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
        public static SectionStack HubStack<TCommand>(string title, string href, string homeHref, IComponent extraItem, TCommand titleCommand, params IComponent[] moreTitleCommands) where TCommand : IComponent
            => HubStack(title, href, homeHref,
                extraItem is null ? null : new[] { extraItem },
                new IComponent[] { titleCommand }.Concat(moreTitleCommands ?? Array.Empty<IComponent>()).Where(c => c != null).ToArray());
    }
}

namespace Mosaik
{
    // Reached only as UI.Dialog(title, showCloseIcon: ...) and UI.Dialog(description: ...): extensions of
    // Mosaik.UI, so they do not clash with the Dialog forwarders of the same parameter types.
    public static class UIDialogExtensions
    {
        extension(UI)
        {
            /// <summary>A dialog titled with the text; showCloseIcon lets the user close it from its corner.</summary>
            public static Dialog Dialog(string title, bool showCloseIcon)
                => Tesserae.UI.Dialog(null, Tesserae.UI.TextBlock(title).SemiBold().Medium(), showCloseIcon);

            /// <summary>A dialog that shows the description as its content.</summary>
            public static Dialog Dialog(IComponent description) => Tesserae.UI.Dialog(description);
        }
    }
}
