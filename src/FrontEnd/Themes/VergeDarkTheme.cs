/*
 * Dark palette of constant hex strings for ITheme; ConvertedTheme reads it once and, since IsDark
 * is true, lightens the derived shades.
 */
namespace Mosaik.FrontEnd.Themes
{
    public class VergeDarkTheme : ITheme
    {
        public string Name => "On the Verge";
        public bool IsDark => true;

        public string Background => "#131313";
        public string Foreground => "#FFFFFF";
        public string SecondaryBackground => "#393939";
        public string SecondaryForeground => "#49FFD1";
        public string Primary => "#4E1CE4";
        public string PrimaryHover => "#551DFB";
        public string PrimaryForeground => "#FFFFFF";
        public string Sidebar => "#4E1CE4";
        public string DarkBorder => "#270E72";
        public string LightBorder => "#741EFF";
        /// <summary>
        /// Empty entries give null colors, so their CSS variables are skipped; the Sidebar set
        /// above is used without any fallback.
        /// </summary>
        public string Danger => "";
        public string Shadow => "";
        public string Scrollbar => "";
    }
}
