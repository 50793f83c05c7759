using H5;

namespace Mosaik.Helpers.JS.ForceGraph.Graph2D
{
    /// <summary>
    /// Base of a node handed to <see cref="ForceGraph2D{TNode, TLink}"/>: it owns the plain JS object the
    /// force-graph library lays out, and reads the id and the positions the simulation writes there.
    /// </summary>
    public abstract class INode2D : JSWrapper
    {
        protected INode2D() { Attach(Interop.NewObject()); }

        public string id { get => Interop.Get<string>(JsObject, "id"); set => Interop.Set(JsObject, "id", value); }
        public double x { get => Interop.Get<double>(JsObject, "x"); set => Interop.Set(JsObject, "x", value); }
        public double y { get => Interop.Get<double>(JsObject, "y"); set => Interop.Set(JsObject, "y", value); }

        /// <summary>Pinned position; null lets the simulation move the node.</summary>
        public double? fx { get => Interop.Get<double?>(JsObject, "fx"); set => Interop.Set(JsObject, "fx", value); }
        public double? fy { get => Interop.Get<double?>(JsObject, "fy"); set => Interop.Set(JsObject, "fy", value); }
    }
}
