using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Mosaik.Schema
{
    /// <summary>The panels of the home view's recent activity.</summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum HomeViewElementType
    {
        RecentProjectFiles,
        RecentActivityInbox,
        RecentActivityFeeds,
        RecentActivityCalendar
    }
}
