/*
 * Supplies a fixed light color scheme through ITheme: only Name varies, set by the constructor and
 * writable afterwards, while IsDark is always false.
 */
using Mosaik.FrontEnd.Themes;

namespace Mosaik.Settings
{
    public class AutoLightTheme : ITheme
    {
        /// <summary>
        /// Stores the name as given, with no null or empty check.
        /// </summary>
        public AutoLightTheme(string name)
        {
            Name = name;
        }

        public string Name {get;set;}
        public bool IsDark => false;

        public string Background => "#FFFFFF";

        public string Foreground => "#323130";

        public string SecondaryBackground => "#EDF0F3";

        public string SecondaryForeground => "#65676B";

        public string Primary => "#0006D2";

        public string PrimaryHover => "";

        public string PrimaryForeground => "#FFFFFF";

        /// <summary>
        /// Sidebar reuses the SecondaryBackground color.
        /// </summary>
        public string Sidebar => "#EDF0F3";

        public string DarkBorder => "";

        public string LightBorder => "";

        public string Danger => "";

        public string Shadow => "";

        public string Scrollbar => "";
    }
}
