// Stand-in for the Tesserae UI library: renders the component its function yields, again on Refresh.
using System;
using static H5.Core.dom;

namespace Tesserae
{
    public sealed class DeferSync : IDefer
    {
        private readonly Func<IComponent> _generator;
        private readonly HTMLElement _container;
        private int _debounceMs;
        private double _debounceTimer = -1;
        private bool _rendered;

        public DeferSync(Func<IComponent> generator)
        {
            _generator = generator;
            _container = document.createElement("div");
            _container.className = "tss-defer";
        }

        public HTMLElement Render()
        {
            if (!_rendered)
            {
                _rendered = true;
                Build();
            }
            return _container;
        }

        public IDefer Debounce(int milliseconds)
        {
            _debounceMs = milliseconds;
            return this;
        }

        // The content is built when rendered, so there is no mounting to wait for.
        public IDefer DoNotWaitForComponentMountingBeforeRendering() => this;

        public void Refresh()
        {
            if (!_rendered) return;
            if (_debounceMs <= 0)
            {
                Build();
                return;
            }
            if (_debounceTimer >= 0) window.clearTimeout(_debounceTimer);
            _debounceTimer = window.setTimeout(_ => { _debounceTimer = -1; Build(); }, _debounceMs);
        }

        private void Build()
        {
            TssDom.ClearChildren(_container);
            var content = _generator()?.Render();
            if (content != null) _container.appendChild(content);
        }
    }
}
