using static H5.Core.dom;

namespace Mosaik
{
    public static class DefaultSettingsExtensions
    {
        /// <summary>
        /// Reloads the workspace's custom stylesheet (the page's link with id "custom-css"), bypassing the
        /// browser cache when forced; a page without one has nothing to reload.
        /// </summary>
        public static void ReloadCustomCSS(this App.DefaultSettings settings, bool force)
        {
            if (document.getElementById("custom-css") is HTMLLinkElement link && !string.IsNullOrEmpty(link.href))
            {
                var href = link.href.Split('?')[0];
                link.href = force ? href + "?v=" + System.DateTime.UtcNow.Ticks : href;
            }
        }
    }
}
