// Stand-in for the Tesserae UI library: renders the component its task yields (a load message meanwhile), again on Refresh.
using System;
using System.Threading.Tasks;
using static H5.Core.dom;

namespace Tesserae
{
    public sealed class DeferredComponent : DeferBase
    {
        private readonly Func<Task<IComponent>> _generator;
        private readonly IComponent _loadMessage;
        private bool _waitForMount = true;
        private bool _hasContent;
        private int _version;

        public DeferredComponent(Func<Task<IComponent>> generator, IComponent loadMessage = null)
        {
            _generator = generator;
            _loadMessage = loadMessage;
        }

        public override IDefer DoNotWaitForComponentMountingBeforeRendering()
        {
            _waitForMount = false;
            return this;
        }

        // By default the task first runs once the component is on the page.
        protected override void FirstRender()
        {
            Show(_loadMessage?.Render() ?? LoadingPlaceholder());
            if (_waitForMount) TssDom.WhenMounted(Container, Build);
            else Build();
        }

        protected override void Build() => LoadAsync().FireAndForget();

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
    }
}
