/*
 * Light palette of constant hex strings; every member is set, so ConvertedTheme emits its full
 * variable set with light-mode luminosity reductions.
 */
namespace Mosaik.FrontEnd.Themes
{
    public class OctoLightTheme : ITheme
    {
        public string Name => "Octo";
        public bool IsDark => false;

        public string Background => "#FFFFFF";
        public string Foreground => "#24292E";
        public string SecondaryBackground => "#F6F8FA";
        public string SecondaryForeground => "#586069";
        public string Primary => "#1F6FEB";
        public string PrimaryHover => "#1C64D4";
        public string PrimaryForeground => "#FFFFFF";
        public string Sidebar => "#F6F8FA";
        public string DarkBorder => "#E1E4E8";
        public string LightBorder => "#F6F8FA";
        /// <summary>
        /// Reused for the invalid-border variable and, darkened by 18 and 24, for the danger hover
        /// and active backgrounds.
        /// </summary>
        public string Danger => "#EA2B2B";
        public string Shadow => "#000000";
        public string Scrollbar => "#ECEEF0";
    }
}
