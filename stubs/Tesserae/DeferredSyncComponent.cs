// Stand-in for the Tesserae UI library: renders the component its function yields, again on Refresh.
using System;

namespace Tesserae
{
    public sealed class DeferredSyncComponent : DeferBase
    {
        private readonly Func<IComponent> _generator;
        private bool _waitForMount = true;

        public DeferredSyncComponent(Func<IComponent> generator) => _generator = generator;

        public override IDefer DoNotWaitForComponentMountingBeforeRendering()
        {
            _waitForMount = false;
            return this;
        }

        // As Defer: by default the function first runs once the component is on the page (so it may use what its
        // caller sets after building it).
        protected override void FirstRender()
        {
            if (_waitForMount) TssDom.WhenMounted(Container, Build);
            else Build();
        }

        protected override void Build() => Show(_generator()?.Render());
    }
}
