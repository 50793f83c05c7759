namespace Mosaik.FrontEnd.Themes
{
    /// <summary>
    /// Colors are strings. IsDark tells dark themes from light ones.
    /// </summary>
    public interface ITheme
    {
        string Name { get; }

        bool IsDark { get; }
        string Background { get; }
        string Foreground { get; }

        string SecondaryBackground { get; }
        string SecondaryForeground { get; }

        string Primary { get; }
        string PrimaryHover { get; }
        string PrimaryForeground { get; }
        string Sidebar { get; }
        string DarkBorder { get; }
        string LightBorder { get; }
        string Danger { get; }
        string Shadow { get; }
        string Scrollbar { get; }
    }
}
