/*
 * Light palette of constant hex strings; two members are empty, and ConvertedTheme handles them by
 * fallback or by omission.
 */
namespace Mosaik.FrontEnd.Themes
{
    public class MidnightCommanderLightTheme : ITheme
    {
        public string Name => "Midnight Commander";
        public bool IsDark => false;

        public string Background => "#FFFFFF";
        public string Foreground => "#3465A4";
        public string SecondaryBackground => "#3465A4";
        public string SecondaryForeground => "#535B65";
        public string Primary => "#EEEEE9";
        /// <summary>
        /// Empty, so ConvertedTheme falls back to Primary for the hover and active shades.
        /// </summary>
        public string PrimaryHover => "";
        public string PrimaryForeground => "#000070";
        public string Sidebar => "#CAD4E3";
        public string DarkBorder => "#000000";
        public string LightBorder => "#2F5B94";
        public string Danger => "#FF6161";
        /// <summary>
        /// Empty, so no shadow variables are written for this theme.
        /// </summary>
        public string Shadow => "";
        public string Scrollbar => "#4874AD";
    }
}
