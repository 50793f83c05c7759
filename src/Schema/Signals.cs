using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Mosaik.Schema
{
    /// <summary>Things a user did that are counted for them.</summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum Signals
    {
        ChatAI_NewChat,
        NSpaceStarted,
        Q_PAGE_OPENED_INBOX,
        SEE_CALENDARS
    }
}
