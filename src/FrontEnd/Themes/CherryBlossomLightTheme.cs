/*
 * Supplies a fixed light palette through ITheme as constant hex strings; with IsDark false,
 * ConvertedTheme darkens the derived shades by its light modifiers instead of lightening them.
 */
namespace Mosaik.FrontEnd.Themes
{
    public class CherryBlossomLightTheme : ITheme
    {
        public string Name => "Cherry Blossom";
        public bool IsDark => false;

        public string Background => "#FFFFFF";
        public string Foreground => "#282924";
        public string SecondaryBackground => "#F0F7FA";
        public string SecondaryForeground => "#282924";
        public string Primary => "#946979";
        public string PrimaryHover => "#8F4A64";
        public string PrimaryForeground => "#FFFFFF";
        public string Sidebar => "#DDD3EC";
        public string DarkBorder => "#282924";
        public string LightBorder => "#282924";
        /// <summary>
        /// These three empty values make ConvertedTheme.Convert return null, so no danger, shadow
        /// or scrollbar variables are written.
        /// </summary>
        public string Danger => "";
        public string Shadow => "";
        public string Scrollbar => "";
    }
}
