/*
 * Picker choices serialize as member-name text through StringEnumConverter, so renaming any member
 * changes the JSON.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Mosaik.Schema
{
    /// <summary>What the desktop file picker selects.</summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum FileSelectorType
    {
        /// <summary>
        /// First member, so it has value 0 and is the enum's default.
        /// </summary>
        PickFile,
        Folders,
        Image,
        PSTMBOXArchive,
        openMboxFile,
    }
}
