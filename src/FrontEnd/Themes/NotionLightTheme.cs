/*
 * Light palette of constant hex strings; with IsDark false, ConvertedTheme darkens derived shades,
 * for instance primary hover by 38 and active by 60 luminosity.
 */
namespace Mosaik.FrontEnd.Themes
{
    public class NotionLightTheme : ITheme
    {
        public string Name => "Notion";
        public bool IsDark => false;

        public string Background => "#FFFFFF";
        public string Foreground => "#37352F";
        public string SecondaryBackground => "#F7F6F3";
        public string SecondaryForeground => "#37352F";
        public string Primary => "#2EAADC";
        public string PrimaryHover => "#069CCD";
        public string PrimaryForeground => "#FFFFFF";
        public string Sidebar => "#F7F6F3";
        public string DarkBorder => "#37352F";
        public string LightBorder => "#F7F7F5";
        public string Danger => "#EB5757";
        public string Shadow => "#BBBBBB";
        /// <summary>
        /// Emitted inside rgba() with alphas from 0.03 to 0.32 for the track, thumb and simplebar
        /// colors.
        /// </summary>
        public string Scrollbar => "#E5E5E5";
    }
}
