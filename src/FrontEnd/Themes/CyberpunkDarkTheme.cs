/*
 * Defines a dark palette whose members all return constant hex strings; ConvertedTheme reads them
 * once in its constructor and turns them into CSS custom properties.
 */
namespace Mosaik.FrontEnd.Themes
{
    public class CyberpunkDarkTheme : ITheme
    {
        public string Name => "Cyberpunk";
        public bool IsDark => true;

        public string Background => "#2E2F37";
        public string Foreground => "#39D5D2";
        public string SecondaryBackground => "#00102E";
        public string SecondaryForeground => "#39D5D2";
        public string Primary => "#E553F9";
        public string PrimaryHover => "#B92FCC";
        public string PrimaryForeground => "#000000";
        public string Sidebar => "#061632";
        public string DarkBorder => "#39D5D2";
        public string LightBorder => "#39D5D2";
        /// <summary>
        /// Empty strings here become null colors, which AppendIfNotNull skips without writing any
        /// declaration.
        /// </summary>
        public string Danger => "";
        public string Shadow => "";
        public string Scrollbar => "";
    }
}
