/*
 * Supplies a fixed dark palette through ITheme as constant hex strings; ConvertedTheme parses them
 * and, because IsDark is true, raises luminosity for the derived hover and active shades.
 */
namespace Mosaik.FrontEnd.Themes
{
    public class AestheticSunDarkTheme : ITheme
    {
        public string Name => "Aesthetic Sun";
        public bool IsDark => true;

        public string Background => "#2E2F37";
        public string Foreground => "#E3B65E";
        public string SecondaryBackground => "#342E59";
        public string SecondaryForeground => "#E3B65E";
        public string Primary => "#FF4A86";
        public string PrimaryHover => "#F52268";
        public string PrimaryForeground => "#000000";
        public string Sidebar => "#3B477D";
        public string DarkBorder => "#E3B65E";
        public string LightBorder => "#E3B65E";
        /// <summary>
        /// These three empty values convert to null, so ConvertedTheme writes no danger,
        /// invalid-border, shadow or scrollbar variables for this theme.
        /// </summary>
        public string Danger => "";
        public string Shadow => "";
        public string Scrollbar => "";
    }
}
