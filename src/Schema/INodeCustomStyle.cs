namespace Mosaik.Schema
{
    /// <summary>A style whose colour, icon, name and label depend on the node itself.</summary>
    public interface INodeCustomStyle
    {
        string GetColor(Node node);
        string GetIcon(Node node);
        string GetDisplayName(Node node);
        string GetLabel(Node node);
    }
}
