/*
 * Light palette for ITheme; IsDark false makes ConvertedTheme subtract luminosity for the hover,
 * active and tooltip shades.
 */
namespace Mosaik.FrontEnd.Themes
{
    public class PastelLightTheme : ITheme
    {
        public string Name => "Pastel";
        public bool IsDark => false;

        public string Background => "#FFFFFF";
        public string Foreground => "#794E4E";
        public string SecondaryBackground => "#FEEEED";
        public string SecondaryForeground => "#794E4E";
        public string Primary => "#E0DBFF";
        public string PrimaryHover => "#A699F7";
        public string PrimaryForeground => "#150099";
        public string Sidebar => "#FFDBDC";
        public string DarkBorder => "#794E4E";
        public string LightBorder => "#794E4E";
        /// <summary>
        /// These empty strings convert to null, so ToCSS writes no danger, invalid-border,
        /// scrollbar or shadow variables.
        /// </summary>
        public string Danger => "";
        public string Shadow => "";
        public string Scrollbar => "";
    }
}
