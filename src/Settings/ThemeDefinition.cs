/*
 * Builds the list of selectable color themes and applies one of them to the page. Each entry
 * copies the colors of an ITheme and may carry a dark variant. The public Activate finds an entry
 * by source and name and hands it to the private overload. That overload puts the shared Tesserae
 * UI into light or dark mode from the source and the system's prefers-color-scheme query, then
 * calls the last overload. The last overload swaps the page's single injected stylesheet for the
 * new one. For Auto, and for a null or unknown source, a media-query listener repeats this
 * whenever the system's mode changes.
 */
using System.Linq;
using Mosaik.FrontEnd.Desktop;
using Mosaik.FrontEnd.Themes;
using Mosaik.Schema;
using Mosaik.Workspaces;
#pragma warning disable CS0436

namespace Mosaik.Settings
{
    public class ThemeDefinition
    {
        /// <summary>
        /// The one style element this class has injected into the page head, kept so the next
        /// activation can remove it before adding its own.
        /// </summary>
        static H5.Core.dom.HTMLStyleElement _currentThemeStyle;
        readonly PreferredTheme source;
        readonly string name;
        readonly bool isDark;
        readonly string backgroundColor;
        readonly string foregroundColor;
        readonly string secondaryBackground;
        readonly string sidebar;
        readonly string primaryColor;
        ThemeDefinition darkTheme;
        readonly ITheme theme;
        /// <summary>
        /// The variant last applied, which is either the chosen theme or its dark version.
        /// </summary>
        static ThemeDefinition _activeTheme;
        // The theme as chosen, whose dark variant a switch of the system's mode follows.
        static ThemeDefinition _chosenTheme;
        // The one media query the change listener is attached to and detached from.
        static H5.Core.dom.MediaQueryList _darkModeQuery;

        public ThemeDefinition(PreferredTheme source, ITheme theme)
        {
            this.source = source;
            this.name = theme.Name;
            this.isDark = theme.IsDark;
            this.backgroundColor = theme.Background;
            this.foregroundColor = theme.Foreground;
            this.secondaryBackground = theme.SecondaryBackground;
            // A null or empty sidebar color from the theme falls back to its secondary background.
            this.sidebar = string.IsNullOrEmpty(theme.Sidebar) ? theme.SecondaryBackground : theme.Sidebar;
            this.primaryColor = theme.Primary;
            this.darkTheme = null;
            this.theme = theme;
        }

        /// <summary>
        /// Returns the same instance so a dark variant can be attached inline in the
        /// AvailableThemes initializer.
        /// </summary>
        public ThemeDefinition WithDarkVersion(ThemeDefinition darkTheme)
        {
            this.darkTheme = darkTheme;
            return this;
        }

        public static void Activate(string name, PreferredTheme? source)
        {
            // A null source is matched as Auto, and the source and name must both match. For
            // example, name "Light" with source Auto finds nothing, because the "Light" entry's
            // source is Light.
            ThemeDefinition theme = AvailableThemes.FirstOrDefault(t => t.Source == (source ?? PreferredTheme.Auto) && t.Name == name);
            if (theme == null)
            {
                // With no match, the first entry, the Auto theme, is used.
                theme = AvailableThemes[0];
            }
            Activate(source, theme);
        }

        static void Activate(PreferredTheme? source, ThemeDefinition theme)
        {
            // The query is created on the first activation only, so adding and removing the
            // listener always act on the same object.
            var mq = _darkModeQuery ??= H5.Core.dom.window.matchMedia("(prefers-color-scheme: dark)");
            _activeTheme = _chosenTheme = theme;
            switch (source)
            {
                // A null source also lands here, so it behaves like Auto and follows the system's
                // mode.
                case PreferredTheme.Auto:
                default:
                    if (mq.matches)
                    {
                        Tesserae.UI.Theme.Dark();
                        _activeTheme = theme.DarkTheme ?? theme;
                    }
                    else
                    {
                        Tesserae.UI.Theme.Light();
                        _activeTheme = theme;
                    }
                    // Only this branch subscribes to system mode changes. The Light and Dark
                    // branches unsubscribe, so a fixed choice stays put when the system's mode
                    // changes.
                    mq.addListener(ThemeChangeListener);
                    break;
                case PreferredTheme.Light:
                    mq.removeListener(ThemeChangeListener);
                    Tesserae.UI.Theme.Light();
                    _activeTheme = theme;
                    break;
                case PreferredTheme.Dark:
                    mq.removeListener(ThemeChangeListener);
                    Tesserae.UI.Theme.Dark();
                    _activeTheme = theme.DarkTheme ?? theme;
                    break;
            }
            // Tesserae's mode has already been set in each branch, and the next overload reads it
            // to pick the variant.
            Activate(_activeTheme);
        }

        static void Activate(ThemeDefinition activeTheme)
        {
            if (_currentThemeStyle != null)
            {
                _currentThemeStyle.remove();
                _currentThemeStyle = null;
            }

            // In dark mode the dark variant is followed again. A variant with no DarkTheme of its
            // own, such as the Auto dark version, resolves to itself. So passing either the chosen
            // theme or its already-resolved dark variant yields the same result.
            var effectiveTheme = !Tesserae.UI.Theme.IsDark ? activeTheme : activeTheme.DarkTheme ?? activeTheme;
            var converted = new ConvertedTheme(effectiveTheme.FullTheme);
            var css = converted.ToCSS();

            _currentThemeStyle = (H5.Core.dom.HTMLStyleElement) H5.Core.dom.document.createElement("style");
            _currentThemeStyle.type = "text/css";
            _currentThemeStyle.appendChild(H5.Core.dom.document.createTextNode(css));
            var head = H5.Core.dom.document.getElementsByTagName("head")[0];
            // The stylesheet is appended to the first head element, so it comes after styles
            // already in the head.
            head.appendChild(_currentThemeStyle);

            // Under Electron the native window background is also set, from the converted theme's
            // background.
            if (ElectronBridge.IsRunningOnElectron())
            {
                Workspace.ChangeWindowBackground(converted.Background);
            }
        }

        /// <summary>
        /// Runs only while an Auto-style activation is subscribed. It flips Tesserae's mode to
        /// match the system before re-applying, so the IsDark check in Activate sees the new mode.
        /// </summary>
        static void ThemeChangeListener(H5.Core.dom.MediaQueryList e)
        {
            if (e.matches)
            {
                Tesserae.UI.Theme.Dark();
            }
            else
            {
                Tesserae.UI.Theme.Light();
            }
            // Activate only follows DarkTheme from the theme it is given, so the chosen theme (not
            // the dark variant that may be active) is the one given for the new mode.
            _activeTheme = e.matches ? _chosenTheme.DarkTheme ?? _chosenTheme : _chosenTheme;
            Activate(_activeTheme);
        }

        public PreferredTheme Source => this.source;
        public string Name => this.name;
        public bool IsDark => this.isDark;
        public string BackgroundColor => this.backgroundColor;
        public string ForegroundColor => this.foregroundColor;
        public string SecondaryBackground => this.secondaryBackground;
        public string Sidebar => this.sidebar;
        public string PrimaryColor => this.primaryColor;
        public ThemeDefinition DarkTheme { get => this.darkTheme; set => this.darkTheme = value; }
        public ITheme FullTheme => this.theme;

        /// <summary>
        /// Lookup matches on source and name. Dark variants attached with WithDarkVersion are not
        /// entries themselves, so they are reached only through their light entry. The first entry
        /// is the fallback for a failed lookup.
        /// </summary>
        public static readonly ThemeDefinition[] AvailableThemes = new[]
        {
            new ThemeDefinition(PreferredTheme.Auto, new AutoLightTheme("Auto")).WithDarkVersion(new ThemeDefinition(PreferredTheme.Auto, new AutoDarkTheme("Auto"))),
            new ThemeDefinition(PreferredTheme.Light, new AutoLightTheme("Light")),
            new ThemeDefinition(PreferredTheme.Dark, new AutoDarkTheme("Dark")),
            new ThemeDefinition(PreferredTheme.Dark, new SunsetDarkTheme()),
            new ThemeDefinition(PreferredTheme.Dark, new NeonDarkTheme()),
            new ThemeDefinition(PreferredTheme.Auto, new MidnightCommanderLightTheme()).WithDarkVersion(new ThemeDefinition(PreferredTheme.Auto, new MidnightCommanderDarkTheme())),
            new ThemeDefinition(PreferredTheme.Light, new ExpressoLightTheme()),
            new ThemeDefinition(PreferredTheme.Auto, new OctoLightTheme()).WithDarkVersion(new ThemeDefinition(PreferredTheme.Auto, new OctoDarkTheme())),
            new ThemeDefinition(PreferredTheme.Auto, new NotionLightTheme()).WithDarkVersion(new ThemeDefinition(PreferredTheme.Auto, new NotionDarkTheme())),
            new ThemeDefinition(PreferredTheme.Dark, new EightiesDreamDarkTheme()),
            new ThemeDefinition(PreferredTheme.Dark, new AestheticSunDarkTheme()),
            new ThemeDefinition(PreferredTheme.Dark, new CyberpunkDarkTheme()),
            new ThemeDefinition(PreferredTheme.Dark, new ElevenDarkTheme()),
            new ThemeDefinition(PreferredTheme.Dark, new VergeDarkTheme()),
            new ThemeDefinition(PreferredTheme.Light, new CherryBlossomLightTheme()),
            new ThemeDefinition(PreferredTheme.Light, new PastelLightTheme()),
            new ThemeDefinition(PreferredTheme.Auto, new SolarizedLightTheme()).WithDarkVersion(new ThemeDefinition(PreferredTheme.Auto, new SolarizedDarkTheme())),
        };
    }
}
