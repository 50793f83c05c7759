// Stand-in for the Tesserae UI library: a value that can be read and watched for changes.
namespace Tesserae
{
    public interface IObservable<T>
    {
        T Value { get; }
        void Observe(ObservableEvent.ValueChanged<T> valueGetter);
        void ObserveFutureChanges(ObservableEvent.ValueChanged<T> valueGetter);
        void StopObserving(ObservableEvent.ValueChanged<T> valueGetter);
    }
}
