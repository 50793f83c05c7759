using static H5.Core.dom;

namespace Mosaik.Overlay
{
    /// <summary>The page-wide layer above the app (fixed, full window, click-through) that floating pieces are added to.</summary>
    public static class Overlay
    {
        public static HTMLElement Layer { get; private set; }

        public static void Initialize()
        {
            if (Layer != null && Layer.parentElement != null) return;
            Layer = (HTMLElement)document.createElement("div");
            Layer.className = "app-overlay";
            Layer.setAttribute("style", "position: fixed; left: 0; top: 0; width: 100%; height: 100%; pointer-events: none; z-index: 900;");
            document.body.appendChild(Layer);
        }
    }
}
