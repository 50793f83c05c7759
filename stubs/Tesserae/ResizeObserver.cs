// Stand-in for the Tesserae UI library: watches elements' size (over the browser's ResizeObserver) and calls OnResize when it changes.
using System;
using H5;
using static H5.Core.dom;

namespace Tesserae
{
    public class ResizeObserver
    {
        private readonly object _observer;

        public Action OnResize { get; set; }

        /// <summary>Called with a "resize" event when an observed element's size changes.</summary>
        public Action<Event> OnResizeElement { get; set; }

        public ResizeObserver()
        {
            Action fire = () =>
            {
                OnResize?.Invoke();
                if (OnResizeElement != null) OnResizeElement(Script.Write<Event>("new Event('resize')"));
            };
            _observer = Script.Write<object>("new ResizeObserver(() => {0}())", fire);
        }

        public void Observe(HTMLElement element) => Script.Write("{0}.observe({1})", _observer, element);
    }
}
