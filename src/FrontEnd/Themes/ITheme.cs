/*
 * Turns a theme's hex color strings into one CSS rule of custom properties. An ITheme supplies the
 * colors as strings. The ConvertedTheme constructor parses each one once into a Tesserae Color,
 * using fallbacks for PrimaryHover and Sidebar, and keeps null for any color that is empty or
 * fails to parse. ToCSS then writes one "-root" variable per slot. For each, it converts the color
 * to HSL and shifts luminosity up by a dark modifier or down by a light modifier, depending on
 * IsDark. It finally appends a constant block that wraps those roots in rgb(). Null colors produce
 * no variable.
 */
using System;
using System.Linq;
using System.Text;
using Tesserae;

namespace Mosaik.FrontEnd.Themes
{
    /// <summary>
    /// Represents a complete theme.
    /// Colors are strings. IsDark tells dark themes from light ones.
    /// </summary>
    public interface ITheme
    {

        /// <summary>
        /// the friendly name of the theme.
        /// </summary>
        string Name { get; }

        /// <summary>
        /// true if this is a dark theme, false otherwise.
        /// </summary>
        bool IsDark { get; }

        /// <summary>
        /// Each color is a string passed to Color.FromString; a null or empty string means the slot
        /// is absent, and a string that fails to parse is logged and then treated the same way.
        /// </summary>
        string Background { get; }
        string Foreground { get; }
        string SecondaryBackground { get; }
        string SecondaryForeground { get; }
        string Primary { get; }
        string PrimaryHover { get; }
        string PrimaryForeground { get; }
        string Sidebar { get; }

        /// <summary>
        /// Implementations may leave these empty; Convert then returns null for them.
        /// </summary>
        string DarkBorder { get; }
        string LightBorder { get; }
        string Danger { get; }
        string Shadow { get; }
        string Scrollbar { get; }
    }

    /// <summary>
    /// Represent a theme that is ready to be turned into CSS.
    /// </summary>
    public class ConvertedTheme
    {
        /// <summary>
        /// Every slot is converted eagerly, so parsing and any console logging happen once here
        /// rather than in ToCSS. IsDark is copied as-is and later chooses between the dark and
        /// light modifiers.
        /// </summary>
        public ConvertedTheme(ITheme theme)
        {
            IsDark = theme.IsDark;
            Background = Convert(theme.Background);
            Foreground = Convert(theme.Foreground);
            SecondaryBackground = Convert(theme.SecondaryBackground);
            SecondaryForeground = Convert(theme.SecondaryForeground);
            Primary = Convert(theme.Primary);
            // An empty PrimaryHover falls back to Primary, and an empty Sidebar falls back to
            // SecondaryBackground. A theme with an empty PrimaryHover therefore gets primary hover
            // and active shades derived from Primary.
            PrimaryHover = Convert(theme.PrimaryHover, theme.Primary);
            PrimaryForeground = Convert(theme.PrimaryForeground);
            Sidebar = Convert(theme.Sidebar, theme.SecondaryBackground);
            DarkBorder = Convert(theme.DarkBorder);
            LightBorder = Convert(theme.LightBorder);
            Danger = Convert(theme.Danger);
            Shadow = Convert(theme.Shadow);
            Scrollbar = Convert(theme.Scrollbar);
        }

        /// <summary>
        /// Returns the first source that is neither null nor empty, parsed with Color.FromString,
        /// and null if every source is null or empty. A whitespace-only source passes the filter,
        /// so it is chosen and then yields null without later sources being tried. Through params,
        /// callers pass one string or a main value followed by a fallback.
        /// </summary>
        private static Color Convert(params string[] sources)
        {
            var src = sources.FirstOrDefault(s => !string.IsNullOrEmpty(s));
            if (string.IsNullOrWhiteSpace(src))
                return null;

            try
            {
                return Color.FromString(src);
            }
            catch (Exception ex)
            {
                // A parse failure is logged to the browser console through H5 and turned into
                // null, so one bad color drops its own variables instead of aborting construction.
                H5.Core.dom.console.log(ex.ToString());
                return null;
            }
        }


        public bool IsDark { get; }
        public Color Background { get; }
        public Color Foreground { get; }
        public Color SecondaryBackground { get; }
        public Color SecondaryForeground { get; }
        public Color Primary { get; }
        public Color PrimaryHover { get; }
        public Color PrimaryForeground { get; }
        public Color Sidebar { get; }


        public Color DarkBorder { get; }
        public Color LightBorder { get; }
        public Color Danger { get; }
        public Color Shadow { get; }
        public Color Scrollbar { get; }

        /// <summary>
        /// Writes one declaration of the form --name: followed by prefix, value, suffix and a
        /// semicolon; a null color writes nothing, which is how absent theme colors disappear from
        /// the output. The color is cast to HSLColor, and its Luminosity is raised by darkModifier
        /// for dark themes or lowered by lightModifier for light ones. Only one of the two
        /// modifiers applies per call, and passing 0, 0 means no luminosity shift. ToRGBvar renders
        /// the value that the constant block later wraps in rgb(var(...)).
        /// </summary>
        private void AppendIfNotNull(StringBuilder sb, string name, Color color, int lightModifier, int darkModifier, string prefix = "", string suffix = "")
        {
            if (color != null)
            {
                var hsl = (HSLColor)color;
                if (IsDark)
                {
                    hsl.Luminosity += darkModifier;
                }
                else
                {
                    hsl.Luminosity -= lightModifier;
                }

                sb
                    .Append("--")
                    .Append(name)
                    .Append(":")
                    .Append(prefix)
                    .Append(hsl.ToRGBvar())
                    .Append(suffix)
                    .AppendLine(";");
            }
        }

        /// <summary>
        /// Builds a single rule shared by :root and .tss-dark-mode. It first writes the computed
        /// -root variables in a fixed order, then a constant block that defines the usable
        /// variables on top of them. Each call rebuilds the string from the stored colors.
        /// </summary>
        public string ToCSS()
        {
            var sb = new StringBuilder();

            // Both selectors receive identical values, so the output is the same whether or not
            // the dark-mode class is present.
            sb.AppendLine(":root, .tss-dark-mode {");
            this.AppendIfNotNull(sb, "tss-default-background-color-root", this.Background, 0, 0);
            // Background hover uses modifiers 29 and 6, so a dark theme gets Background luminosity
            // +6 and a light theme gets −29; the active shade below uses +32 or −19.
            this.AppendIfNotNull(sb, "tss-default-background-hover-color-root", this.Background, 29, 6);
            this.AppendIfNotNull(sb, "tss-default-background-active-color-root", this.Background, 19, 32);
            this.AppendIfNotNull(sb, "tss-sidebar-background-color-root", this.Sidebar, 0, 0);

            this.AppendIfNotNull(sb, "tss-default-foreground-color-root", this.Foreground, 0, 0);
            this.AppendIfNotNull(sb, "tss-default-foreground-hover-color-root", this.Foreground, 17, 36);
            // Hover and active foreground use identical modifiers, so both states get the same
            // shade: +36 in dark themes, −17 in light ones.
            this.AppendIfNotNull(sb, "tss-default-foreground-active-color-root", this.Foreground, 17, 36);

            this.AppendIfNotNull(sb, "tss-secondary-background-color-root", this.SecondaryBackground, 0, 0);
            this.AppendIfNotNull(sb, "tss-secondary-foreground-color-root", this.SecondaryForeground, 0, 0);

            // The default border, dark border and separator all come from SecondaryBackground;
            // only the dark border is shifted, by 20 in dark themes or by 10 in light ones.
            this.AppendIfNotNull(sb, "tss-default-border-color-root", this.SecondaryBackground, 0, 0);
            this.AppendIfNotNull(sb, "tss-dark-border-color-root", this.SecondaryBackground, 10, 20);
            this.AppendIfNotNull(sb, "tss-default-separator-color-root", this.SecondaryBackground, 0, 0);
            this.AppendIfNotNull(sb, "tss-invalid-border-color-root", this.Danger, 0, 0);

            // The progress background reuses the background-active shifts: +32 in dark themes, −19
            // in light ones.
            this.AppendIfNotNull(sb, "tss-progress-background-color-root", this.Background, 19, 32);

            // Tooltip colors swap roles by mode. Dark themes use Background lightened by 67 for
            // the tooltip and Foreground lightened by 31 for its text; light themes use Foreground
            // darkened by 2 and Background darkened by 5.
            this.AppendIfNotNull(sb, "tss-tooltip-background-color-root", this.IsDark ? this.Background : this.Foreground, 2, 67);
            this.AppendIfNotNull(sb, "tss-tooltip-foreground-color-root", this.IsDark ? this.Foreground : this.Background, 5, 31);

            this.AppendIfNotNull(sb, "tss-link-color-root", this.Primary, 0, 0);

            this.AppendIfNotNull(sb, "tss-primary-background-color-root", this.Primary, 0, 0);
            // Primary hover and active come from PrimaryHover, which already falls back to
            // Primary. They are shifted by 61 and 83 in dark themes or by 38 and 60 in light ones,
            // while the border uses Primary shifted by 38 in either mode.
            this.AppendIfNotNull(sb, "tss-primary-background-hover-color-root", this.PrimaryHover, 38, 61);
            this.AppendIfNotNull(sb, "tss-primary-background-active-color-root", this.PrimaryHover, 60, 83);
            this.AppendIfNotNull(sb, "tss-primary-border-color-root", this.Primary, 38, 38);
            this.AppendIfNotNull(sb, "tss-primary-foreground-color-root", this.PrimaryForeground, 0, 0);
            this.AppendIfNotNull(sb, "tss-primary-foreground-hover-color-root", this.PrimaryForeground, 0, 0);
            this.AppendIfNotNull(sb, "tss-primary-foreground-active-color-root", this.PrimaryForeground, 0, 0);

            this.AppendIfNotNull(sb, "tss-danger-background-color-root", this.Danger, 0, 0);
            this.AppendIfNotNull(sb, "tss-danger-background-hover-color-root", this.Danger, 18, 47);
            this.AppendIfNotNull(sb, "tss-danger-background-active-color-root", this.Danger, 24, 54);
            this.AppendIfNotNull(sb, "tss-danger-border-color-root", this.Danger, 0, 0);
            // The danger foregrounds reuse PrimaryForeground in all three states, so they are
            // written even when Danger is empty.
            this.AppendIfNotNull(sb, "tss-danger-foreground-color-root", this.PrimaryForeground, 0, 0);
            this.AppendIfNotNull(sb, "tss-danger-foreground-hover-color-root", this.PrimaryForeground, 0, 0);
            this.AppendIfNotNull(sb, "tss-danger-foreground-active-color-root", this.PrimaryForeground, 0, 0);

            // Scrollbar and shadow entries wrap the value in " rgba(" plus a fixed alpha such as
            // ", 0.10)", so these variables hold complete colors rather than a root to be wrapped
            // later.
            this.AppendIfNotNull(sb, "tss-scrollbar-track-color", this.Scrollbar, 0, 0, " rgba(",", 0.10)");
            this.AppendIfNotNull(sb, "tss-scrollbar-track-hidden-color", this.Scrollbar, 0, 0, " rgba(",", 0.03)");
            this.AppendIfNotNull(sb, "tss-scrollbar-thumb-color", this.Scrollbar, 0, 0, " rgba(",", 0.15)");
            this.AppendIfNotNull(sb, "tss-scrollbar-thumb-hidden-color", this.Scrollbar, 0, 0, " rgba(",", 0.04)");
            this.AppendIfNotNull(sb, "tss-simplebar-thumb-color", this.Scrollbar, 0, 0, " rgba(",",0.32)");

            // These two colors feed --tss-box-shadow and --tss-card-shadow in the constant block
            // below.
            this.AppendIfNotNull(sb, "tss-shadow-color-from", this.Shadow, 0, 0, " rgba(",",0.132)");
            this.AppendIfNotNull(sb, "tss-shadow-color-to", this.Shadow, 0, 0, " rgba(",",0.108)");

            // The constant declarations map each -root variable to a usable color with
            // rgb(var(...)) and add a 0.2-alpha transparent primary. They are written
            // unconditionally, whether or not the matching root was emitted above.
            sb.Append(@"
    --tss-default-background-color: rgb(var(--tss-default-background-color-root ));
    --tss-default-foreground-color: rgb(var(--tss-default-foreground-color-root ));
    --tss-secondary-background-color: rgb(var(--tss-secondary-background-color-root ));
    --tss-secondary-foreground-color: rgb(var(--tss-secondary-foreground-color-root ));
    --tss-sidebar-background-color: rgb(var(--tss-sidebar-background-color-root ));
    --tss-disabled-background-color: rgb(var(--tss-disabled-background-color-root ));
    --tss-disabled-foreground-color: rgb(var(--tss-disabled-foreground-color-root ));
    --tss-default-border-color: rgb(var(--tss-default-border-color-root ));
    --tss-dark-border-color: rgb(var(--tss-dark-border-color-root ));
    --tss-default-separator-color: rgb(var(--tss-default-separator-color-root ));
    --tss-invalid-border-color: rgb(var(--tss-invalid-border-color-root ));
    --tss-default-background-hover-color: rgb(var(--tss-default-background-hover-color-root ));
    --tss-default-foreground-hover-color: rgb(var(--tss-default-foreground-hover-color-root ));
    --tss-default-background-active-color: rgb(var(--tss-default-background-active-color-root ));
    --tss-default-foreground-active-color: rgb(var(--tss-default-foreground-active-color-root ));
    --tss-progress-background-color: rgb(var(--tss-progress-background-color-root ));
    --tss-link-color: rgb(var(--tss-link-color-root ));
    --tss-tooltip-background-color: rgb(var(--tss-tooltip-background-color-root ));
    --tss-tooltip-foreground-color: rgb(var(--tss-tooltip-foreground-color-root ));
    --tss-primary-background-color: rgb(var(--tss-primary-background-color-root ));
    --tss-primary-foreground-color: rgb(var(--tss-primary-foreground-color-root ));
    --tss-primary-border-color: rgb(var(--tss-primary-border-color-root ));
    --tss-primary-background-hover-color: rgb(var(--tss-primary-background-hover-color-root ));
    --tss-primary-foreground-hover-color: rgb(var(--tss-primary-foreground-hover-color-root ));
    --tss-primary-background-active-color: rgb(var(--tss-primary-background-active-color-root ));
    --tss-primary-foreground-active-color: rgb(var(--tss-primary-foreground-active-color-root ));
    --tss-primary-background-color-transparent: rgba(var(--tss-primary-background-color-root), 0.2);
    --tss-warning-background-color: rgb(var(--tss-warning-background-color-root ));
    --tss-warning-foreground-color: rgb(var(--tss-warning-foreground-color-root ));
    --tss-danger-background-color: rgb(var(--tss-danger-background-color-root ));
    --tss-danger-foreground-color: rgb(var(--tss-danger-foreground-color-root ));
    --tss-danger-border-color: rgb(var(--tss-danger-border-color-root ));
    --tss-danger-background-hover-color: rgb(var(--tss-danger-background-hover-color-root ));
    --tss-danger-foreground-hover-color: rgb(var(--tss-danger-foreground-hover-color-root ));
    --tss-danger-background-active-color: rgb(var(--tss-danger-background-active-color-root ));
    --tss-danger-foreground-active-color: rgb(var(--tss-danger-foreground-active-color-root ));
    --tss-success-background-color: rgb(var(--tss-success-background-color-root ));
    --tss-success-foreground-color: rgb(var(--tss-success-foreground-color-root ));
    --tss-success-border-color: rgb(var(--tss-success-border-color-root ));
    --tss-success-background-hover-color: rgb(var(--tss-success-background-hover-color-root ));
    --tss-success-foreground-hover-color: rgb(var(--tss-success-foreground-hover-color-root ));
    --tss-success-background-active-color: rgb(var(--tss-success-background-active-color-root ));
    --tss-success-foreground-active-color: rgb(var(--tss-success-foreground-active-color-root ));
    --tss-slider-color: rgb(var(--tss-slider-color-root ));
    --tss-slider-active-color: rgb(var(--tss-slider-active-color-root ));
    --tss-slider-disabled-color: rgb(var(--tss-slider-disabled-color-root ));
    --tss-navbar-background-color: rgb(var(--tss-navbar-background-color-root ));
    --tss-navbar-foreground-color: rgb(var(--tss-navbar-foreground-color-root ));
    --tss-box-shadow: 0 1.6px 3.6px 0 var(--tss-shadow-color-from), 0 0.3px 0.9px 0 var(--tss-shadow-color-to);
    --tss-card-shadow: 0 1.6px 3.6px 0 var(--tss-shadow-color-from), 0 0.3px 0.9px 0 var(--tss-shadow-color-to);");

            sb.AppendLine("}");
            return sb.ToString();
        }
    }
}
