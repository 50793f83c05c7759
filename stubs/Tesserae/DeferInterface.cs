// Stand-in for the Tesserae UI library: a component that renders its content when that content is ready.
namespace Tesserae
{
    public interface IDefer : IComponent
    {
        void Refresh();
        IDefer Debounce(int milliseconds);
        IDefer DoNotWaitForComponentMountingBeforeRendering();
    }
}
