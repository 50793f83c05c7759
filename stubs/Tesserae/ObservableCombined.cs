// Stand-in for the Tesserae UI library: two observables watched as one pair.
namespace Tesserae
{
    public class CombinedObservable<T1, T2> : IObservable<(T1 first, T2 second)>
    {
        private readonly IObservable<T1> _first;
        private readonly IObservable<T2> _second;
        private event ObservableEvent.ValueChanged<(T1 first, T2 second)> ValueChanged;

        public CombinedObservable(IObservable<T1> first, IObservable<T2> second)
        {
            _first = first;
            _second = second;
            _first.ObserveFutureChanges(_ => Changed());
            _second.ObserveFutureChanges(_ => Changed());
        }

        public (T1 first, T2 second) Value => (_first.Value, _second.Value);

        public void Observe(ObservableEvent.ValueChanged<(T1 first, T2 second)> valueGetter)
        {
            ValueChanged += valueGetter;
            valueGetter(Value);
        }

        public void ObserveFutureChanges(ObservableEvent.ValueChanged<(T1 first, T2 second)> valueGetter) => ValueChanged += valueGetter;

        public void StopObserving(ObservableEvent.ValueChanged<(T1 first, T2 second)> valueGetter) => ValueChanged -= valueGetter;

        private void Changed() => ValueChanged?.Invoke(Value);
    }
}
