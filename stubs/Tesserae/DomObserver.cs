// Stand-in for the Tesserae UI library: runs callbacks when an element is added to or removed from the page.
using System;
using static H5.Core.dom;

namespace Tesserae
{
    public static class DomObserver
    {
        public static void WhenMounted(HTMLElement element, Action action) => TssDom.WhenMounted(element, action);
        public static void WhenRemoved(HTMLElement element, Action action) => TssDom.WhenRemoved(element, action);
        public static void CleanUnusedReferences() => TssDom.DropDetached();
    }
}
