using Mosaik.Components;
using Tesserae;

namespace Mosaik
{
    public static partial class UI
    {
        public static CardContent CardContent(Header header) => new CardContent(header, null);

        /// <summary>A hub page whose title row carries one command (e.g. an add button).</summary>
        public static SectionStack HubStack(string hubTitle, string href, string homeHref, IComponent title)
            => HubStack(hubTitle, href, homeHref, null, title is null ? null : new[] { title });
    }
}
