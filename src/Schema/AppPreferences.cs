namespace Mosaik.Schema
{
    /// <summary>The desktop app's general preferences.</summary>
    public class AppPreferences
    {
    }
}
