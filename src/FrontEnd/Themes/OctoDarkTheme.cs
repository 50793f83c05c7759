/*
 * Dark palette for ITheme; each member is a fixed hex string that ConvertedTheme parses once and
 * renders into CSS variables.
 */
namespace Mosaik.FrontEnd.Themes
{
    public class OctoDarkTheme : ITheme
    {
        public string Name => "Octo";
        public bool IsDark => true;

        public string Background => "#0D1117";
        public string Foreground => "#C9D1D9";
        public string SecondaryBackground => "#161B22";
        public string SecondaryForeground => "#8B949E";
        public string Primary => "#1F6FEB";
        public string PrimaryHover => "#1C64D4";
        public string PrimaryForeground => "#FFFFFF";
        public string Sidebar => "#161B22";
        public string DarkBorder => "#30363D";
        public string LightBorder => "#161B22";
        /// <summary>
        /// Also drives the invalid-border variable and the danger hover and active shades,
        /// lightened by 47 and 54.
        /// </summary>
        public string Danger => "#F85149";
        public string Shadow => "#000000";
        public string Scrollbar => "#22262D";
    }
}
