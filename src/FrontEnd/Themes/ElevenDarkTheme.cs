/*
 * Constant dark palette for ITheme; IsDark true steers ConvertedTheme to add luminosity, for
 * example +67 to Background for the tooltip background.
 */
namespace Mosaik.FrontEnd.Themes
{
    public class ElevenDarkTheme : ITheme
    {
        public string Name => "Eleven";
        public bool IsDark => true;

        public string Background => "#222222";
        public string Foreground => "#FCE8E9";
        public string SecondaryBackground => "#0B0126";
        public string SecondaryForeground => "#FCE8E9";
        public string Primary => "#926C98";
        public string PrimaryHover => "#92579C";
        public string PrimaryForeground => "#FFFFFF";
        public string Sidebar => "#74144A";
        public string DarkBorder => "#FCE8E9";
        public string LightBorder => "#FCE8E9";
        /// <summary>
        /// As in the other partial palettes, these empty entries produce null colors, and their
        /// variables are left out of the CSS.
        /// </summary>
        public string Danger => "";
        public string Shadow => "";
        public string Scrollbar => "";
    }
}
