/*
 * Dark palette with every ITheme member set to a constant hex string; ConvertedTheme parses each
 * one and, because IsDark is true, lightens the derived shades by its dark modifiers.
 */
namespace Mosaik.FrontEnd.Themes
{
    public class MidnightCommanderDarkTheme : ITheme
    {
        public string Name => "Midnight Commander";
        public bool IsDark => true;

        public string Background => "#2A5389";
        public string Foreground => "#FFFFFF";
        public string SecondaryBackground => "#3465A4";
        public string SecondaryForeground => "#EEEEE9";
        /// <summary>
        /// The primary hover and active shades come from PrimaryHover, not Primary, lightened here
        /// by 61 and 83.
        /// </summary>
        public string Primary => "#000070";
        public string PrimaryHover => "#000065";
        public string PrimaryForeground => "#EEEEE9";
        public string Sidebar => "#22426D";
        public string DarkBorder => "#FFFFFF";
        public string LightBorder => "#2F5B94";
        public string Danger => "#FF6161";
        public string Shadow => "#000000";
        public string Scrollbar => "#4874AD";
    }
}
