// Stand-in for the Tesserae UI library: UI.Defer / UI.DeferSync, alone or following observables.
using System;
using System.Threading.Tasks;

namespace Tesserae
{
    public static partial class UI
    {
        public static IDefer Defer(Func<Task<IComponent>> generator, IComponent loadMessage = null) => new Defer(generator, loadMessage);

        public static IDefer Defer<T>(IObservable<T> observable, Func<T, Task<IComponent>> generator, IComponent loadMessage = null)
            => Follow(new Defer(() => generator(observable.Value), loadMessage), observable);

        public static IDefer Defer<T1, T2>(IObservable<T1> o1, IObservable<T2> o2, Func<T1, T2, Task<IComponent>> generator, IComponent loadMessage = null)
            => Follow(Follow(new Defer(() => generator(o1.Value, o2.Value), loadMessage), o1), o2);

        // Shows whichever component the observable holds.
        public static IDefer Defer(IObservable<IComponent> observable) => Follow(new DeferSync(() => observable.Value), observable);

        public static IDefer DeferSync(Func<IComponent> generator) => new DeferSync(generator);

        public static IDefer DeferSync<T>(IObservable<T> observable, Func<T, IComponent> generator)
            => Follow(new DeferSync(() => generator(observable.Value)), observable);

        public static IDefer DeferSync<T1, T2>(IObservable<T1> o1, IObservable<T2> o2, Func<T1, T2, IComponent> generator)
            => Follow(Follow(new DeferSync(() => generator(o1.Value, o2.Value)), o1), o2);

        private static IDefer Follow<T>(IDefer defer, IObservable<T> observable)
        {
            observable.ObserveFutureChanges(_ => defer.Refresh());
            return defer;
        }
    }
}
