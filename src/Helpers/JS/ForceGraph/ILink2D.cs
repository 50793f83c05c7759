using H5;

namespace Mosaik.Helpers.JS.ForceGraph.Graph2D
{
    /// <summary>Base of a link handed to <see cref="ForceGraph2D{TNode, TLink}"/>: it owns the plain JS object the library draws.</summary>
    public abstract class ILink2D : JSWrapper
    {
        protected ILink2D() { Attach(Interop.NewObject()); }
    }
}
