// Stand-in for the Tesserae UI library: renders the component its function yields, again on Refresh.
using System;

namespace Tesserae
{
    public sealed class DeferredSyncComponent : DeferBase
    {
        private readonly Func<IComponent> _generator;

        public DeferredSyncComponent(Func<IComponent> generator) => _generator = generator;

        protected override void FirstRender() => Build();

        protected override void Build() => Show(_generator()?.Render());
    }
}
