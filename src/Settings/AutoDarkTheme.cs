using Mosaik.FrontEnd.Themes;

namespace Mosaik.Settings
{
    /// <summary>
    /// The default automatic dark theme.
    /// </summary>
    /// <param name="name">The unique name of the theme.</param>
    public class AutoDarkTheme(string name) : ITheme
    {
        /// <inheritdoc/>
        public string Name { get; set; } = name;

        /// <inheritdoc/>
        public bool IsDark => true;

        /// <inheritdoc/>
        public string Background => "#0D1117";

        /// <inheritdoc/>
        public string Foreground => "#E7EDF3";

        /// <inheritdoc/>
        public string SecondaryBackground => "#131E2E";

        /// <inheritdoc/>
        public string SecondaryForeground => "#778390";

        /// <inheritdoc/>
        public string Primary => "#3A3FFF";

        /// <inheritdoc/>
        public string PrimaryHover => "#1B20F2";

        /// <inheritdoc/>
        public string PrimaryForeground => "#FFFFFF";

        /// <inheritdoc/>
        public string Sidebar => "";

        /// <inheritdoc/>
        public string DarkBorder => "";

        /// <inheritdoc/>
        public string LightBorder => "";

        /// <inheritdoc/>
        public string Danger => "";

        /// <inheritdoc/>
        public string Shadow => "";

        /// <inheritdoc/>
        public string Scrollbar => "";
    }
}
