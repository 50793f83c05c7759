using H5.Core;
using Mosaik.Schema;
using Tesserae;

namespace Mosaik.FrontEnd.Desktop
{
    /// <summary>One changelog entry as the desktop app shows it: title, date and the text of the change.</summary>
    public sealed class DesktopChangeView : IComponent
    {
        private readonly IComponent _content;

        public DesktopChangeView(WebsiteChangelogEntry entry)
        {
            _content = Tesserae.UI.VStack().P(24).W(480).Children(
                Tesserae.UI.TextBlock(entry.Title ?? "").SemiBold().Medium(),
                Tesserae.UI.TextBlock(entry.Date.HasValue ? entry.Date.Value.ToString("yyyy-MM-dd") : "").Tiny().Secondary().PB(12),
                Tesserae.UI.TextBlock(entry.Body ?? "").BreakSpaces());
        }

        public dom.HTMLElement Render() => _content.Render();
    }
}
