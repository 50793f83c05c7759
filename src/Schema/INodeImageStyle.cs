using Mosaik.Schema;

namespace Mosaik
{
    /// <summary>A style that shows an image of the node (a photo, a logo) in place of its icon.</summary>
    public interface INodeImageStyle
    {
        string GetImage(Node node);
    }
}
