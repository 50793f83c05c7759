// Stand-in for the Tesserae UI library: the container helper called through its class name (IContainerExtensions.Children(...)).
namespace Tesserae
{
    public static class IContainerExtensions
    {
        public static Stack Children(Stack stack, params IComponent[] children) => stack.Children(children);
    }
}
