/*
 * Dark palette returned through ITheme as constant, non-empty hex strings, which ConvertedTheme
 * renders into root CSS variables.
 */
namespace Mosaik.FrontEnd.Themes
{
    public class SunsetDarkTheme : ITheme
    {
        public string Name => "Sunset";
        public bool IsDark => true;

        public string Background => "#333333";
        public string Foreground => "#FFFFFF";
        public string SecondaryBackground => "#414141";
        public string SecondaryForeground => "#BABABA";
        public string Primary => "#FF5C00";
        public string PrimaryHover => "#E65300";
        /// <summary>
        /// Also serves as the danger foreground in all three states.
        /// </summary>
        public string PrimaryForeground => "#FFFFFF";
        public string Sidebar => "#414141";
        public string DarkBorder => "#474747";
        public string LightBorder => "#414141";
        public string Danger => "#FF334E";
        public string Shadow => "#000000";
        public string Scrollbar => "#3A3A3A";
    }
}
