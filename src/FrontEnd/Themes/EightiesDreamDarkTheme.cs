/*
 * Dark palette of constant hex strings exposed through ITheme; ConvertedTheme converts each one
 * once and applies its dark luminosity increases when building hover, active and tooltip shades.
 */
namespace Mosaik.FrontEnd.Themes
{
    public class EightiesDreamDarkTheme : ITheme
    {
        public string Name => "80's Dream";
        public bool IsDark => true;

        public string Background => "#2E2F37";
        public string Foreground => "#63D3DB";
        public string SecondaryBackground => "#41414E";
        public string SecondaryForeground => "#63D3DB";
        public string Primary => "#AD72FF";
        public string PrimaryHover => "#5D04D6";
        public string PrimaryForeground => "#FFFFFF";
        public string Sidebar => "#371F58";
        public string DarkBorder => "#2C979E";
        public string LightBorder => "#63D3DB";
        /// <summary>
        /// Empty, so Convert yields null and ToCSS writes no danger, invalid-border, scrollbar or
        /// shadow variables for this theme.
        /// </summary>
        public string Danger => "";
        public string Shadow => "";
        public string Scrollbar => "";
    }
}
