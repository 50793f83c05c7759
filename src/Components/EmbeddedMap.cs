/*
 * Shows a map for a search query in an iframe that fills its container. The frame's source URL
 * carries the encoded query and the zoom level. Once the frame loads, its document is passed to
 * the desktop bridge's link-click capture.
 */
using System;
using static H5.Core.dom;
using Tesserae;

namespace Mosaik.Components
{
    // sanitized version acceptable for embedded maps
    public class EmbeddedMap : IComponent
    {
        private readonly HTMLIFrameElement _frame;

        public EmbeddedMap(string query, int zoomLevel = 12)
        {
            _frame = UI.IFrame(UI._());

            // frameborder is correct
            _frame.frameBorder = "0";
            _frame.style.border = "0";
            _frame.style.width = "100%";
            _frame.style.height = "100%";

            // never set this true because undocumented API
            _frame.allowFullscreen = false;

            // The three static fields are joined and every period is removed to form the key
            // parameter. The query is URI-encoded, so spaces or ampersands in it cannot split the
            // query string.
            _frame.src = "https://www.google.com/maps/embed/v1/place?key=" + (KeyStart + KeyMiddle + KeyEnd).Replace(".", "") + "&q=" + H5.Script.EncodeURIComponent(query) + "&zoom=" + zoomLevel;

            _frame.onload = e => {
                FrontEnd.Desktop.ElectronBridge.CaptureLinkClicks(_frame.contentWindow.document);
            };
        }

        public HTMLElement Render() => _frame;

        private static string KeyStart = "YOUR.GOOGLE.MAPS.";
        private static string KeyMiddle = ".API.";
        private static string KeyEnd = ".KEY.";
    }
}
