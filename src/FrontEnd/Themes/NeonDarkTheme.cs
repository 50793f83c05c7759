/*
 * Fixed dark palette returned as hex strings through ITheme; ConvertedTheme turns it into CSS
 * custom properties with dark-mode luminosity increases.
 */
namespace Mosaik.FrontEnd.Themes
{
    public class NeonDarkTheme : ITheme
    {
        public string Name => "Neon";
        public bool IsDark => true;

        public string Background => "#282A36";
        public string Foreground => "#F8F8F2";
        public string SecondaryBackground => "#343746";
        public string SecondaryForeground => "#F8F8F2";
        public string Primary => "#50FA7B";
        public string PrimaryHover => "#42D367";
        public string PrimaryForeground => "#282A36";
        /// <summary>
        /// Written directly as the sidebar variable; an empty value here would make ConvertedTheme
        /// use SecondaryBackground instead.
        /// </summary>
        public string Sidebar => "#343746";
        public string DarkBorder => "#44475A";
        public string LightBorder => "#44475A";
        public string Danger => "#FF5555";
        public string Shadow => "#000000";
        public string Scrollbar => "#44475A";
    }
}
