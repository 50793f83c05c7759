/*
 * Distinguishes keyboard from mouse as the source of a context menu.
 */
using Tesserae;

namespace Mosaik.Helpers
{
    public enum ContextMenuSource
    {
        Keyboard,
        Mouse
    }
}
