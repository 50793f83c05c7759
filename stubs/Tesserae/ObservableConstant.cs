// Stand-in for the Tesserae UI library: an observable whose value never changes.
namespace Tesserae
{
    public sealed class ConstantObservable<T> : IObservable<T>
    {
        public ConstantObservable(T value) => Value = value;

        public T Value { get; }

        public void Observe(ObservableEvent.ValueChanged<T> valueGetter) => valueGetter(Value);

        // Nothing changes, so there is nothing to tell later.
        public void ObserveFutureChanges(ObservableEvent.ValueChanged<T> valueGetter) { }

        public void StopObserving(ObservableEvent.ValueChanged<T> valueGetter) { }
    }
}
