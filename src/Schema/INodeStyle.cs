namespace Mosaik.Schema
{
    /// <summary>How nodes of one type are shown: name, label field, colour and icon.</summary>
    public interface INodeStyle
    {
        string NodeType { get; }
        string DisplayName { get; }
        string LabelField { get; }
        string Color { get; }
        string Icon { get; }
    }
}
