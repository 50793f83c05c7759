// Stand-in for the Tesserae UI library: the callback type of observables.
namespace Tesserae
{
    public static class ObservableEvent
    {
        public delegate void ValueChanged<in T>(T value);
    }
}
