// Stand-in for the Tesserae UI library: light/dark mode (class "tss-dark-mode" on <body>), the primary colour, colour variables.
using static H5.Core.dom;

namespace Tesserae
{
    public class Theme
    {
        protected Theme() { }

        public const string PrimaryBackgroundColor = "var(--tss-primary-background-color)";
        public const string DangerBackgroundColor = "var(--tss-danger-background-color)";

        // Icons of the web crawler dialog.
        public const UIcons DocumentIcon = UIcons.Document;
        public const UIcons Save = UIcons.Disk;
        public const UIcons Crawl = UIcons.Globe;
        public const UIcons Later = UIcons.TimePast;

        public static bool IsDark => document.body.classList.contains("tss-dark-mode");
        public static bool IsLight => !IsDark;

        public static void Dark() => document.body.classList.add("tss-dark-mode");
        public static void Light() => document.body.classList.remove("tss-dark-mode");

        // Sets the primary colour for light mode and for dark mode (both the colour and its bare "r, g, b" form).
        public static void SetPrimary(Color light, Color dark)
        {
            var css = $":root {{ --tss-primary-background-color: {light.ToHex()}; --tss-primary-background-color-root: {light.ToRGBvar()}; }}\n"
                    + $".tss-dark-mode {{ --tss-primary-background-color: {dark.ToHex()}; --tss-primary-background-color-root: {dark.ToRGBvar()}; }}";
            var style = document.getElementById("tss-primary-color");
            if (style == null)
            {
                style = document.createElement("style");
                style.id = "tss-primary-color";
                document.head.appendChild(style);
            }
            style.textContent = css;
        }
    }
}
