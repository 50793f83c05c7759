// Stand-in for the Tesserae UI library: UI.Defer / UI.DeferSync, alone or following observables.
using System;
using System.Threading.Tasks;

namespace Tesserae
{
    public static partial class UI
    {
        public static IDefer Defer(Func<Task<IComponent>> generator, IComponent loadMessage = null) => new DeferredComponent(generator, loadMessage);

        // An async generator that returns its component as a task (return c.AsTask()).
        public static IDefer Defer<T>(Func<Task<Task<T>>> generator, IComponent loadMessage = null) where T : IComponent => Defer(async () => (IComponent) await await generator(), loadMessage);

        public static IDefer Defer<T>(IObservable<T> observable, Func<T, Task<IComponent>> generator, IComponent loadMessage = null)
            => Follow(new DeferredComponent(() => generator(observable.Value), loadMessage), observable);

        public static IDefer Defer<T1, T2>(IObservable<T1> o1, IObservable<T2> o2, Func<T1, T2, Task<IComponent>> generator, IComponent loadMessage = null)
            => Follow(Follow(new DeferredComponent(() => generator(o1.Value, o2.Value), loadMessage), o1), o2);

        // Shows whichever component the observable holds.
        public static IDefer Defer(IObservable<IComponent> observable) => Follow(new DeferredSyncComponent(() => observable.Value), observable);

        public static IDefer DeferSync(Func<IComponent> generator) => new DeferredSyncComponent(generator);

        public static IDefer DeferSync<T>(IObservable<T> observable, Func<T, IComponent> generator)
            => Follow(new DeferredSyncComponent(() => generator(observable.Value)), observable);

        public static IDefer DeferSync<T1, T2>(IObservable<T1> o1, IObservable<T2> o2, Func<T1, T2, IComponent> generator)
            => Follow(Follow(new DeferredSyncComponent(() => generator(o1.Value, o2.Value)), o1), o2);

        private static DeferBase Follow<T>(DeferBase defer, IObservable<T> observable)
        {
            defer.Observe(observable);
            return defer;
        }
    }
}
