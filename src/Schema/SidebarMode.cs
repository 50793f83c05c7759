using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Mosaik.Schema
{
    /// <summary>Default: the user opens and closes the sidebar; Collapsed and Expanded are fixed by the workspace.</summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum SidebarMode
    {
        Default,
        Collapsed,
        Expanded
    }
}
