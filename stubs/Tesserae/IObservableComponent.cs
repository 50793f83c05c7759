// Stand-in for the Tesserae UI library: a component whose value can be observed.
namespace Tesserae
{
    public interface IObservableComponent<T>
    {
        IObservable<T> AsObservable();
    }
}
