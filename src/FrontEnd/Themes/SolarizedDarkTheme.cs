/*
 * Dark palette of fixed hex strings; ConvertedTheme parses each once, logging and dropping any
 * that fail to parse, then lightens the derived shades.
 */
namespace Mosaik.FrontEnd.Themes
{
    public class SolarizedDarkTheme : ITheme
    {
        public string Name => "Solarized";
        public bool IsDark => true;

        public string Background => "#002B36";
        /// <summary>
        /// In dark mode the tooltip text is this color lightened by 31, and the tooltip background
        /// is Background lightened by 67.
        /// </summary>
        public string Foreground => "#EEE8D5";
        public string SecondaryBackground => "#073642";
        public string SecondaryForeground => "#93A1A1";
        public string Primary => "#2AA198";
        public string PrimaryHover => "#269189";
        public string PrimaryForeground => "#EEE8D5";
        public string Sidebar => "#073642";
        public string DarkBorder => "#074B5C";
        public string LightBorder => "#073642";
        public string Danger => "#DC322F";
        public string Shadow => "#000000";
        public string Scrollbar => "#074B5C";
    }
}
