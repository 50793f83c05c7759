namespace Mosaik.Components.NodeRendering
{
    /// <summary>Settings of a custom node renderer.</summary>
    public class NodeRendererSettings
    {
        /// <summary>The preview opens large (80% of the window).</summary>
        public bool IsLargePreview { get; set; }
        /// <summary>Fields users may suggest changes to.</summary>
        public string[] UserSuggestionsForFields { get; set; }
        /// <summary>Users may suggest aliases.</summary>
        public bool UserSuggestionsForAliases { get; set; }
    }
}
