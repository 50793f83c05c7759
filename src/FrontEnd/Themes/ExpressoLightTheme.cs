/*
 * Light palette in which every ITheme member returns a hex string, so ConvertedTheme can emit all
 * of its variables, including danger, shadow and scrollbar.
 */
namespace Mosaik.FrontEnd.Themes
{
    public class ExpressoLightTheme : ITheme
    {
        public string Name => "Expresso";
        /// <summary>
        /// False makes ConvertedTheme subtract the light modifiers, for example lowering background
        /// hover luminosity by 29.
        /// </summary>
        public bool IsDark => false;

        public string Background => "#FFFFFF";
        public string Foreground => "#2A2926";
        public string SecondaryBackground => "#F9F6F2";
        public string SecondaryForeground => "#787773";
        public string Primary => "#653F14";
        public string PrimaryHover => "#5B3912";
        public string PrimaryForeground => "#FFFFFF";
        public string Sidebar => "#F9F6F2";
        public string DarkBorder => "#E8E7E5";
        public string LightBorder => "#F5F5F5";
        public string Danger => "#CF3917";
        public string Shadow => "#000000";
        public string Scrollbar => "#EFECE8";
    }
}
