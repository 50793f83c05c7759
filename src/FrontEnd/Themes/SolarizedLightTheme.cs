/*
 * Light palette of fixed hex strings read by ConvertedTheme, which darkens the derived shades
 * using its light modifiers.
 */
namespace Mosaik.FrontEnd.Themes
{
    public class SolarizedLightTheme : ITheme
    {
        public string Name => "Solarized";
        public bool IsDark => false;

        public string Background => "#FDF6E3";
        /// <summary>
        /// In light mode the tooltip background is this Foreground darkened by 2, and the tooltip
        /// text is Background darkened by 5.
        /// </summary>
        public string Foreground => "#073642";
        public string SecondaryBackground => "#EEE8D5";
        public string SecondaryForeground => "#586E75";
        public string Primary => "#268BD2";
        public string PrimaryHover => "#227DBD";
        public string PrimaryForeground => "#FDF6E3";
        public string Sidebar => "#EEE8D5";
        public string DarkBorder => "#DBD6C3";
        public string LightBorder => "#EEE8D5";
        public string Danger => "#DC322F";
        public string Shadow => "#000000";
        public string Scrollbar => "#DBD6C3";
    }
}
