namespace Mosaik.Schema
{
    /// <summary>How a data source is named and pictured, overriding the built-in look.</summary>
    public class SourceDisplaySetting
    {
        public string DisplayName { get; set; }
        public string ImageUrl { get; set; }
    }
}
