// Stand-in for the H5 toolchain's DOM types: more members the code calls (collection index as uint,
// the clipboard data of a paste event seen as a plain Event).
using H5.Core;

namespace H5.Core
{
    public static partial class dom
    {
        public partial class HTMLCollection
        {
            public Element this[uint index] => this[(int)index];
        }
    }
}

// In the global namespace, so the members are in scope wherever an Event is used.
public static class DomEventClipboardExtensions
{
    extension(dom.Event e)
    {
        /// <summary>The data of a paste, copy or cut event.</summary>
        public dom.DataTransfer clipboardData => H5.Interop.Get<dom.DataTransfer>(e.JsObject, "clipboardData");
    }
}
