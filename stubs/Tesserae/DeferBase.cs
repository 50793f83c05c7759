// Stand-in for the Tesserae UI library: what Defer and DeferSync share (debounced refresh, following observables while on the page).
using System;
using System.Collections.Generic;
using static H5.Core.dom;

namespace Tesserae
{
    public abstract class DeferBase : IDefer
    {
        private readonly List<(Action subscribe, Action unsubscribe)> _observed = new List<(Action, Action)>();
        protected readonly HTMLElement Container;
        private int _debounceMs;
        private double _debounceTimer = -1;
        protected bool Rendered;

        protected DeferBase()
        {
            Container = document.createElement("div");
            Container.className = "tss-defer";
        }

        // The first render starts the content and the following of observables.
        public HTMLElement Render()
        {
            if (!Rendered)
            {
                Rendered = true;
                FirstRender();
                if (_observed.Count > 0) Follow();
            }
            return Container;
        }

        protected abstract void FirstRender();
        protected abstract void Build();

        public IDefer Debounce(int milliseconds)
        {
            _debounceMs = milliseconds;
            return this;
        }

        public virtual IDefer DoNotWaitForComponentMountingBeforeRendering() => this;

        // Builds the content again (after the debounce delay, if one is set); before the first render there is nothing to do.
        public void Refresh()
        {
            if (!Rendered) return;
            if (_debounceMs <= 0)
            {
                Build();
                return;
            }
            if (_debounceTimer >= 0) window.clearTimeout(_debounceTimer);
            _debounceTimer = window.setTimeout(_ => { _debounceTimer = -1; Build(); }, _debounceMs);
        }

        // A change of an observed value rebuilds once the code that made it has run to its end, so
        // that several changes in a row (clear, refill, set a flag) give one build of the last state.
        private bool _refreshQueued;
        private void RefreshSoon()
        {
            if (_refreshQueued) return;
            _refreshQueued = true;
            window.setTimeout(_ => { _refreshQueued = false; if (!_offPage) Refresh(); }, 0);
        }

        internal void Observe<T>(IObservable<T> observable)
        {
            ObservableEvent.ValueChanged<T> onChange = _ => RefreshSoon();
            _observed.Add((() => observable.ObserveFutureChanges(onChange), () => observable.StopObserving(onChange)));
        }

        // Changes are followed while the component is on the page (a rebuild queued before it was taken off is
        // dropped); when it comes back, it is rebuilt with the current values.
        private bool _offPage;
        private void Follow()
        {
            foreach (var o in _observed) o.subscribe();
            TssDom.WhenRemoved(Container, () =>
            {
                _offPage = true;
                foreach (var o in _observed) o.unsubscribe();
                TssDom.WhenMounted(Container, () =>
                {
                    _offPage = false;
                    Follow();
                    Refresh();
                });
            });
        }

        protected void Show(HTMLElement content)
        {
            TssDom.ClearChildren(Container);
            if (content != null) Container.appendChild(content);
        }
    }
}
