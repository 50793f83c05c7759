namespace Mosaik.Components.NodeRendering
{
    /// <summary>The extra commands of a card's footer bar.</summary>
    public class FooterCommands
    {
        public IFooterCommandBarItem[] AdditionalCommands { get; set; }
    }
}
