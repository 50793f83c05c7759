/*
 * None is 0 and so the default; other members name Enter, Tab, both, or App.
 */
namespace Mosaik
{
    public enum InfoBoxMode
    {
        None,
        Enter,
        Tab,
        EnterTab,
        App
    }
}
