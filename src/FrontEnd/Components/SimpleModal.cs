/*
 * Small builders that give modals a common look. The modal has no close button, closes on a click
 * outside it and has vertical padding. The other builders return a centred semibold header, a
 * 650-pixel content column, a large focused text box and a 64-pixel square icon button. Each call
 * returns a new component for the caller to fill.
 */
using Tesserae;
using Tesserae.HTML;

using static TNT.T;

namespace Mosaik.FrontEnd.Components
{
    public static class SimpleModal
    {
        public static Modal Modal(IComponent? header = null)
        {
            return new Modal(header)
                  .HideCloseButton()
                  .LightDismiss()
                  .PT(16)
                  .PB(16);
        }

        public static TextBlock Header(string title)
        {
            return UI.TextBlock(title)
                    .SemiBold()
                    .TextCenter()
                    .WS();
        }

        public static Stack ContentStack()
        {
            return UI.VStack()
                    .W(650)
                    .PT(32)
                    .PL(16)
                    .PR(16);
        }

        /// <summary>
        /// The text box takes focus and grows within its stack from a small base width of 10.
        /// </summary>
        public static TextBox BigTextBox(string placeholder, string? prefilledText = null)
        {
            return UI.TextBox(prefilledText)
                    .Large()
                    .SemiBold()
                    .H(64)
                    .UnlockHeight()
                    .Focus()
                    .SetPlaceholder(placeholder)
                    .W(10)
                    .Grow();
        }

        /// <summary>
        /// The icon string is used as a class list, and a size class is appended after a space.
        /// </summary>
        public static Button BigIconSelect(string icon)
        {
            return UI.Button()
                    .NoPadding()
                    .NoMinSize()
                    .H(64)
                    .W(64)
                    .SetIcon(icon + " tss-fontsize-xxlarge");

        }

    }
}
