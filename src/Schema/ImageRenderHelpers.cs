namespace Mosaik.Schema
{
    public static class ImageRenderHelpers
    {
        /// <summary>
        /// An image of a node may carry the colour to put behind it after a '|', e.g.
        /// "./assets/img/logo.svg|#ffffff". Gives the address and the colour (null when none).
        /// </summary>
        public static (string url, string backgroundColor) ParseImgUrl(string image)
        {
            if (string.IsNullOrEmpty(image)) return (image, null);
            var bar = image.LastIndexOf('|');
            if (bar < 0) return (image, null);
            var color = image.Substring(bar + 1).Trim();
            return (image.Substring(0, bar), color.Length == 0 ? null : color);
        }
    }
}
