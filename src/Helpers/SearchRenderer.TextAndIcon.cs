using Mosaik.Schema;

namespace Mosaik.Helpers
{
    /// <summary>SearchRenderer.GetTextAndIconFor's answer: its icon classes under the name "icon" that some callers give them.</summary>
    public static class SortModeTextAndIconExtensions
    {
        extension((int, string, string Icon, SortModeEnum) textAndIcon)
        {
            public string icon => textAndIcon.Icon;
        }
    }
}
