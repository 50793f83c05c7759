// Stand-in for the Tesserae UI library: renders the component its task yields (a load message meanwhile), again on Refresh.
using System;
using System.Threading.Tasks;
using static H5.Core.dom;

namespace Tesserae
{
    public sealed class Defer : IDefer
    {
        private readonly Func<Task<IComponent>> _generator;
        private readonly IComponent _loadMessage;
        private readonly HTMLElement _container;
        private int _debounceMs;
        private double _debounceTimer = -1;
        private bool _waitForMount = true;
        private bool _rendered, _hasContent;
        private int _version;

        public Defer(Func<Task<IComponent>> generator, IComponent loadMessage = null)
        {
            _generator = generator;
            _loadMessage = loadMessage;
            _container = document.createElement("div");
            _container.className = "tss-defer";
        }

        public HTMLElement Render()
        {
            if (!_rendered)
            {
                _rendered = true;
                if (_waitForMount) TssDom.WhenMounted(_container, Load);
                else Load();
            }
            return _container;
        }

        public IDefer Debounce(int milliseconds)
        {
            _debounceMs = milliseconds;
            return this;
        }

        public IDefer DoNotWaitForComponentMountingBeforeRendering()
        {
            _waitForMount = false;
            return this;
        }

        // Runs the task again (after the debounce delay, if one is set); before the first render it only waits.
        public void Refresh()
        {
            if (!_rendered) return;
            if (_debounceMs <= 0)
            {
                Load();
                return;
            }
            if (_debounceTimer >= 0) window.clearTimeout(_debounceTimer);
            _debounceTimer = window.setTimeout(_ => { _debounceTimer = -1; Load(); }, _debounceMs);
        }

        private void Load() => LoadAsync().FireAndForget();

        // Only the latest run sets the content; the previous content stays until it is ready.
        private async Task LoadAsync()
        {
            var version = ++_version;
            if (!_hasContent) Show(_loadMessage?.Render() ?? LoadingPlaceholder());
            try
            {
                var component = await _generator();
                if (version != _version) return;
                _hasContent = true;
                Show(component?.Render());
            }
            catch (Exception e)
            {
                if (version != _version) return;
                console.error(e.ToString());
                var error = document.createElement("div");
                error.className = "tss-defer-error";
                error.textContent = e.Message;
                Show(error);
            }
        }

        private static HTMLElement LoadingPlaceholder()
        {
            var el = document.createElement("div");
            el.className = "tss-defer-loading";
            return el;
        }

        private void Show(HTMLElement content)
        {
            TssDom.ClearChildren(_container);
            if (content != null) _container.appendChild(content);
        }
    }
}
