/*
 * Kinds of comment entry, carried in JSON by name, e.g. "MarkAsObsolete".
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Mosaik
{
    [JsonConverter(typeof(StringEnumConverter))]
    public enum CommentType
    {
        Comment,
        MarkAsObsolete,
        MarkedObsolete,
        RemoveObsolete,
        CommentRemovedObsolete
    }
}
