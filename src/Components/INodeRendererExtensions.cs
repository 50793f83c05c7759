using System.Threading.Tasks;
using Mosaik.Schema;
using Tesserae;

namespace Mosaik.Components
{
    public static class INodeRendererExtensions
    {
        /// <summary>The renderer's full view of the node when no route parameters come with it.</summary>
        public static Task<IComponent> ViewAsync(this INodeRenderer renderer, Node node) => renderer.ViewAsync(node, new Parameters());
    }
}
