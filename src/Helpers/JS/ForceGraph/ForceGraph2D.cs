/*
 * Wraps one force-graph canvas in a chainable C# API: most members forward a single call to the JS
 * graph object through Call and return this. The constructor patches zoomToFit and adds a
 * ResizeObserver, so the canvas size and any deferred fit both depend on the container. Link
 * members named by string are collected in _linkMembers. CopyLinkMembers then writes their values
 * from the C# link objects onto the JS link objects, and SetData runs it before handing the arrays
 * to graphData. NodeCanvasObject registers one C# renderer for both the visible canvas and the
 * hidden pointer-area canvas.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices.JavaScript;
using H5;
using Tesserae;
using static H5.Core.dom;

namespace Mosaik.Helpers.JS.ForceGraph.Graph2D
{
    /// <summary>
    /// Binding of the force-graph library's 2D graph (npm force-graph, global <c>ForceGraph</c>): one canvas graph in
    /// a container element. Setters return the graph so calls chain like the library's own API.
    /// </summary>
    public sealed class ForceGraph2D<TNode, TLink> where TNode : INode2D where TLink : ILink2D
    {
        /// <summary>
        /// The library's graph instance; every setter, event hook and data call goes to this
        /// object.
        /// </summary>
        private readonly JSObject _graph;
        /// <summary>
        /// Current data, replaced as a whole by SetData; CopyLinkMembers reads _links, so a member
        /// registered later is copied onto these same links.
        /// </summary>
        private List<TNode> _nodes = new List<TNode>();
        private List<TLink> _links = new List<TLink>();
        // Link members named by string accessors (LinkSource("SourceUID") ...): copied onto the JS links on SetData.
        private readonly HashSet<string> _linkMembers = new HashSet<string>();

        /// <summary>
        /// The try/catch accepts both forms of the library, a constructor (new ForceGraph(el)) and
        /// a factory (ForceGraph()(el)). While the container is unsized, the patched zoomToFit
        /// still returns g so chains go on. Each deferred call overwrites pending, and the observer
        /// resizes the canvas before replaying it.
        /// </summary>
        public ForceGraph2D(HTMLElement container)
        {
            // The canvas follows the container's size (the library alone sizes it to the window). The library's zoom
            // measures the canvas on the page, so the last fit asked for before the container has its size waits for it.
            _graph = Script.Write<JSObject>(@"(function(el){ let g; try { g = new ForceGraph(el); } catch (e) { g = ForceGraph()(el); }
                const fit = g.zoomToFit, sized = () => el.clientWidth > 0 && el.clientHeight > 0; let pending = null;
                g.zoomToFit = function() { if (sized()) return fit.apply(g, arguments); pending = arguments; return g; };
                new ResizeObserver(() => { if (sized()) { g.width(el.clientWidth).height(el.clientHeight); if (pending) { fit.apply(g, pending); pending = null; } } }).observe(el);
                return g; })({0})", container);
        }

        /// <summary>
        /// Calls the named library method with the arguments and returns this, which is how every
        /// setter below chains; whatever the library returns is dropped.
        /// </summary>
        private ForceGraph2D<TNode, TLink> Call(string method, params object[] args)
        {
            Interop.CallVoid(_graph, method, args);
            return this;
        }

        public string BackgroundColor { set => Call("backgroundColor", value); }
        /// <summary>
        /// Called with no arguments, the library method acts as a getter; after the observer has
        /// run, these match the container's clientWidth and clientHeight.
        /// </summary>
        public double Width => Interop.Call<double>(_graph, "width");
        public double Height => Interop.Call<double>(_graph, "height");

        public ForceGraph2D<TNode, TLink> EnablePointerInteraction(bool enable) => Call("enablePointerInteraction", enable);
        /// <summary>
        /// One flag drives both zoom and pan; this wrapper cannot set them apart.
        /// </summary>
        public ForceGraph2D<TNode, TLink> EnableZoomPanInteraction(bool enable) => Call("enableZoomInteraction", enable).Call("enablePanInteraction", enable);
        public ForceGraph2D<TNode, TLink> EnableNodeDrag(bool enable) => Call("enableNodeDrag", enable);
        public ForceGraph2D<TNode, TLink> CenterAt(double x, double y, int durationMs) => Call("centerAt", x, y, durationMs);
        public ForceGraph2D<TNode, TLink> CooldownTime(int ms) => Call("cooldownTime", ms);
        public ForceGraph2D<TNode, TLink> WarmupTicks(int ticks) => Call("warmupTicks", ticks);
        public ForceGraph2D<TNode, TLink> SetNodeId(string member) => Call("nodeId", member);

        /// <summary>
        /// Records the member so the next SetData copies its value onto each JS link; unlike
        /// LinkCurvature(string), links already shown are not updated here.
        /// </summary>
        public ForceGraph2D<TNode, TLink> LinkSource(string member) { _linkMembers.Add(member); return Call("linkSource", member); }
        public ForceGraph2D<TNode, TLink> LinkTarget(string member) { _linkMembers.Add(member); return Call("linkTarget", member); }
        /// <summary>
        /// Copies at once as well, so links already passed to SetData also get their curvature
        /// values.
        /// </summary>
        public ForceGraph2D<TNode, TLink> LinkCurvature(string member) { _linkMembers.Add(member); CopyLinkMembers(); return Call("linkCurvature", member); }
        public ForceGraph2D<TNode, TLink> LinkCurvature(float curvature) => Call("linkCurvature", curvature);
        public ForceGraph2D<TNode, TLink> LinkDirectionalArrowLength(float length) => Call("linkDirectionalArrowLength", length);
        public ForceGraph2D<TNode, TLink> LinkVisibility(Func<TLink, bool> visible) => Call("linkVisibility", visible);
        public ForceGraph2D<TNode, TLink> LinkWidth(Func<TLink, float> width) => Call("linkWidth", width);
        public ForceGraph2D<TNode, TLink> LinkLabel(Func<TLink, string> label) => Call("linkLabel", label);
        public ForceGraph2D<TNode, TLink> LinkColor(Func<TLink, string> color) => Call("linkColor", color);

        public ForceGraph2D<TNode, TLink> NodeVisibility(Func<TNode, bool> visible) => Call("nodeVisibility", visible);

        /// <summary>The hover tooltip; the library shows it as HTML.</summary>
        public ForceGraph2D<TNode, TLink> NodeLabel(Func<TNode, IComponent> label)
            => Call("nodeLabel", new Func<TNode, string>(n => label(n)?.Render()?.outerHTML ?? ""));

        public ForceGraph2D<TNode, TLink> NodeCanvasObjectMode(Func<TNode, string> mode) => Call("nodeCanvasObjectMode", mode);

        /// <summary>
        /// Draws each node. The same drawing also paints the node's pointer area on the library's hidden canvas
        /// (isShadowContext = true); there every fill and stroke takes the node's pick color.
        /// </summary>
        public ForceGraph2D<TNode, TLink> NodeCanvasObject(Action<TNode, CanvasRenderingContext2D, float, bool> render)
        {
            // Visible canvas: the library's scale arrives as a double, is narrowed to float, and
            // the renderer gets isShadowContext false.
            Call("nodeCanvasObject", new Action<TNode, CanvasRenderingContext2D, double>((n, ctx, scale) => render(n, ctx, (float)scale, false)));
            // The pointer-area painter wraps each hidden context in a Proxy, made once per context
            // and cached in a WeakMap. The set trap replaces any fillStyle or strokeStyle the
            // renderer assigns with the current pick color, which lives in the shared state object
            // and is updated before every node. The get trap binds methods to the real context,
            // because native canvas methods fail when called on the proxy. Both styles are preset,
            // so shapes drawn without setting a style also take the pick color.
            Script.Write(@"(function(g, cb) {
                const proxies = new WeakMap(); const state = { color: null };
                g.nodePointerAreaPaint(function(node, color, ctx, scale) {
                    let p = proxies.get(ctx);
                    if (!p) {
                        p = new Proxy(ctx, {
                            set(t, k, v) { if (k === 'fillStyle' || k === 'strokeStyle') v = state.color; t[k] = v; return true; },
                            get(t, k) { const v = t[k]; return typeof v === 'function' ? v.bind(t) : v; }
                        });
                        proxies.set(ctx, p);
                    }
                    state.color = color;
                    ctx.fillStyle = color; ctx.strokeStyle = color;
                    cb(node, p, scale);
                });
            })({0}, {1})", _graph, new Action<TNode, CanvasRenderingContext2D, double>((n, ctx, scale) => render(n, ctx, (float)scale, true)));
            return this;
        }

        public ForceGraph2D<TNode, TLink> OnZoom(Action onZoom) => Call("onZoom", onZoom);
        public ForceGraph2D<TNode, TLink> OnZoomEnd(Action onZoomEnd) => Call("onZoomEnd", onZoomEnd);
        public ForceGraph2D<TNode, TLink> OnEngineTick(Action onTick) => Call("onEngineTick", onTick);
        public ForceGraph2D<TNode, TLink> OnEngineStop(Action onStop) => Call("onEngineStop", onStop);
        public ForceGraph2D<TNode, TLink> OnNodeClick(Action<TNode, PointerEvent> onClick) => Call("onNodeClick", onClick);
        public ForceGraph2D<TNode, TLink> OnNodeRightClick(Action<TNode> onRightClick) => Call("onNodeRightClick", onRightClick);
        public ForceGraph2D<TNode, TLink> OnNodeHover(Action<TNode, TNode> onHover) => Call("onNodeHover", onHover);
        public ForceGraph2D<TNode, TLink> OnLinkHover(Action<TLink> onHover) => Call("onLinkHover", onHover);
        public ForceGraph2D<TNode, TLink> OnNodeDrag(Action<TNode, Translate> onDrag) => Call("onNodeDrag", onDrag);
        public ForceGraph2D<TNode, TLink> OnNodeDragEnd(Action<TNode, Translate> onDragEnd) => Call("onNodeDragEnd", onDragEnd);
        public ForceGraph2D<TNode, TLink> OnBackgroundClick(Action<MouseEvent> onClick) => Call("onBackgroundClick", onClick);

        /// <summary>
        /// Returns the lists last given to SetData, not data read back from the library.
        /// </summary>
        public (ReadOnlyArray<TNode> Nodes, ReadOnlyArray<TLink> Links) GetData()
            => (new ReadOnlyArray<TNode>(_nodes), new ReadOnlyArray<TLink>(_links));

        public void SetData(IEnumerable<TNode> nodes, IEnumerable<TLink> links)
        {
            // The lists hold the C# objects alive while the graph shows them.
            _nodes = nodes.ToList();
            _links = links.ToList();
            // Runs before the arrays are built, so each JS link already carries the registered
            // members when graphData reads it.
            CopyLinkMembers();
            // New JS arrays on every call; the library receives each item's JsObject in list
            // order.
            var jsNodes = Script.Write<JSObject>("[]");
            foreach (var n in _nodes) Interop.CallVoid(jsNodes, "push", n.JsObject);
            var jsLinks = Script.Write<JSObject>("[]");
            foreach (var l in _links) Interop.CallVoid(jsLinks, "push", l.JsObject);
            Script.Write("{0}.graphData({ nodes: {1}, links: {2} })", _graph, jsNodes, jsLinks);
        }

        private void CopyLinkMembers()
        {
            foreach (var name in _linkMembers)
            {
                // Looks the name up among the public instance members of TLink and takes the first
                // match; a name with no such member is skipped.
                var member = typeof(TLink).GetMember(name, BindingFlags.Public | BindingFlags.Instance).FirstOrDefault();
                // Members declared on ILink2D or JSWrapper are left out, so only members of the
                // concrete link type are copied.
                if (member == null || member.DeclaringType == typeof(ILink2D) || member.DeclaringType == typeof(JSWrapper)) continue;
                foreach (var l in _links)
                {
                    // Fields and properties are read by reflection and written under the same
                    // name, e.g. LinkSource("SourceUID") sets SourceUID on every JS link to that
                    // link's C# SourceUID.
                    var value = member is FieldInfo f ? f.GetValue(l) : (member as PropertyInfo)?.GetValue(l);
                    Interop.Set(l.JsObject, name, value);
                }
            }
        }

        /// <summary>
        /// Goes through the patched zoomToFit, so before the container has a size the fit waits for
        /// the ResizeObserver.
        /// </summary>
        public ForceGraph2D<TNode, TLink> ZoomToFit(int durationMs, float padding, Func<TNode, bool> filter) => Call("zoomToFit", durationMs, padding, filter);

        public (int X, int Y) Screen2GraphCoords(double x, double y) => ToPoint(Interop.Call<JSObject>(_graph, "screen2GraphCoords", x, y));

        public (int X, int Y) Graph2ScreenCoords(double x, double y) => ToPoint(Interop.Call<JSObject>(_graph, "graph2ScreenCoords", x, y));

        /// <summary>
        /// Rounds both coordinates to the nearest integer, e.g. (12.6, -3.4) becomes (13, -3).
        /// </summary>
        private static (int X, int Y) ToPoint(JSObject p) => ((int)Math.Round(Interop.Get<double>(p, "x")), (int)Math.Round(Interop.Get<double>(p, "y")));
    }
}
