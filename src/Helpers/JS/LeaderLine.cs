/*
 * Creates leader-line arrows between page elements or anchors and controls whether they are shown.
 * Start and end points go through ToJs, so a Tesserae component can stand in for its rendered
 * element. Caption labels and point anchors come only from the static factories, which return
 * opaque wrappers to place in Options or pass as endpoints.
 */
using System.Runtime.InteropServices.JavaScript;
using H5;
using Tesserae;

namespace Mosaik.Helpers.JS
{
    /// <summary>Binding of the leader-line library (npm leader-line, global <c>LeaderLine</c>): an arrow drawn between two elements.</summary>
    public sealed class LeaderLine
    {
        private readonly JSObject _line;

        /// <summary>
        /// Calls the library constructor once; Show, Hide and Remove all act on that single
        /// instance.
        /// </summary>
        public LeaderLine(object start, object end, Options options)
        {
            _line = Script.Write<JSObject>("new LeaderLine({0}, {1}, {2})", ToJs(start), ToJs(end), options);
        }

        public void Show() => Script.Write("{0}.show()", _line);
        public void Hide() => Script.Write("{0}.hide()", _line);
        public void Remove() => Script.Write("{0}.remove()", _line);

        public static CaptionLabel CreateCaptionLabel(CaptionLabelOptions options)
            => new CaptionLabel(Script.Write<JSObject>("LeaderLine.captionLabel({0})", options));

        public static PointAnchor CreatePointAnchor(object element, AnchorOptions options)
            => new PointAnchor(Script.Write<JSObject>("LeaderLine.pointAnchor({0}, {1})", ToJs(element), options));

        /// <summary>
        /// A component is rendered to its element; anything else, such as an element or a
        /// PointAnchor, is passed on unchanged.
        /// </summary>
        private static object ToJs(object o) => o is IComponent c ? c.Render() : o;

        /// <summary>
        /// Internal constructors leave the static factories as the only way to get these wrappers.
        /// </summary>
        public sealed class CaptionLabel : JSWrapper { internal CaptionLabel(JSObject js) : base(js) { } }
        public sealed class PointAnchor : JSWrapper { internal PointAnchor(JSObject js) : base(js) { } }

        /// <summary>
        /// Emitted as a plain JS object literal; the nullable value fields let an option stay
        /// unset.
        /// </summary>
        [ObjectLiteral]
        public sealed class Options
        {
            public string color;
            public DashPlug? startPlug;
            public DashPlug? endPlug;
            public double? size;
            public PathType? path;
            public bool? hide;
            public CaptionLabel startLabel;
            public CaptionLabel endLabel;
            public Socket? startSocket;
            public Socket? endSocket;
        }

        [ObjectLiteral]
        public sealed class CaptionLabelOptions
        {
            public string text;
            public string color;
            public string fontFamily;
            public string fontSize;
            public string fontWeight;
            public string outlineColor;
        }

        /// <summary>
        /// Strings, so a position can be written as a percentage such as "50%".
        /// </summary>
        [ObjectLiteral]
        public sealed class AnchorOptions
        {
            public string x;
            public string y;
        }

        /// <summary>
        /// Names are emitted in lower case, e.g. Arrow1 as "arrow1", which is the form the library
        /// takes for plug names.
        /// </summary>
        [Enum(Emit.StringNameLowerCase)]
        public enum DashPlug { Behind, Disc, Square, Arrow1, Arrow2, Arrow3, Hand, Crosshair }

        [Enum(Emit.StringNameLowerCase)]
        public enum PathType { Straight, Arc, Fluid, Magnet, Grid }

        [Enum(Emit.StringNameLowerCase)]
        public enum Socket { Auto, Top, Right, Bottom, Left }
    }
}
