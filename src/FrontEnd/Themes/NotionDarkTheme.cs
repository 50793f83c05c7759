/*
 * Dark palette whose ITheme members are all non-empty constant hex strings, so every variable
 * ConvertedTheme derives from them is written.
 */
namespace Mosaik.FrontEnd.Themes
{
    public class NotionDarkTheme : ITheme
    {
        public string Name => "Notion";
        public bool IsDark => true;

        public string Background => "#2F3437";
        public string Foreground => "#FFFFFF";
        public string SecondaryBackground => "#373C3F";
        public string SecondaryForeground => "#FFFFFF";
        public string Primary => "#2EAADC";
        public string PrimaryHover => "#069CCD";
        public string PrimaryForeground => "#FFFFFF";
        public string Sidebar => "#373C3F";
        public string DarkBorder => "#4C5053";
        public string LightBorder => "#3F4447";
        public string Danger => "#EB5757";
        /// <summary>
        /// Feeds the two shadow variables with fixed alphas of 0.132 and 0.108 and no luminosity
        /// change.
        /// </summary>
        public string Shadow => "#000000";
        public string Scrollbar => "#393939";
    }
}
