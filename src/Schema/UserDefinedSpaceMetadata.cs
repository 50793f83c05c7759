using UID;

namespace Mosaik.Schema
{
    /// <summary>A space the user made and fills by hand.</summary>
    public class UserDefinedSpaceMetadata : ISpaceMetadata
    {
        public UID128 TaskUID { get; set; }
        public string TaskHash { get; set; }
        public string DisplayName { get; set; }
        public string Description { get; set; }
        public string Icon { get; set; }
        public string FaIcon { get; set; }
        public string Image { get; set; }
        public bool IsSharedSpace { get; set; }
        public UserAccess Access { get; set; }

        /// <summary>The space as a command lists it: its name.</summary>
        [Newtonsoft.Json.JsonIgnore]
        public string Format => DisplayName;
    }
}
