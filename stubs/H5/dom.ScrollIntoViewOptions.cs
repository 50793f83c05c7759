// Stand-in for the H5 toolchain's scroll/focus option types (H5.Core.dom): passed to JS as plain objects.
namespace H5.Core
{
    public static partial class dom
    {
        [ObjectLiteral]
        public partial class ScrollIntoViewOptions
        {
            public ScrollBehavior? behavior;
            public ScrollLogicalPosition? block;
            public ScrollLogicalPosition? inline;
        }

        [ObjectLiteral]
        public partial class ScrollToOptions
        {
            public ScrollBehavior? behavior;
            public double? top;
            public double? left;
        }

        [ObjectLiteral]
        public partial class FocusOptions
        {
            public bool? preventScroll;
        }

        [ObjectLiteral]
        public partial class IntersectionObserverInit
        {
            public Element root;
            public string rootMargin;
            public double? threshold;
        }

        [Enum(Emit.StringName)]
        public enum ScrollBehavior { auto, instant, smooth }

        [Enum(Emit.StringName)]
        public enum ScrollLogicalPosition { start, center, end, nearest }
    }
}
