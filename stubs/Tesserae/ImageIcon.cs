// Stand-in for the Tesserae UI library: an image used as a sidebar icon.
using static H5.Core.dom;

namespace Tesserae
{
    public sealed class ImageIcon : ISidebarIcon
    {
        private string _url;
        private readonly string _theme;

        public ImageIcon(string url, string theme = null)
        {
            _url = url;
            _theme = theme;
        }

        private HTMLImageElement _img;

        public void SetImageSrc(string url)
        {
            _url = url;
            if (_img != null) _img.src = url ?? "";
        }

        public HTMLElement Render()
        {
            if (_img != null) return _img;
            var img = _img = (HTMLImageElement)document.createElement("img");
            img.className = "tss-sidebar-icon tss-sidebar-image-icon" + (string.IsNullOrEmpty(_theme) ? "" : " " + _theme);
            if (!string.IsNullOrEmpty(_url)) img.src = _url;
            return img;
        }
    }
}
