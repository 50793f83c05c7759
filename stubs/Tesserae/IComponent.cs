// Stand-in for the Tesserae UI library: the interface every component implements.
using static H5.Core.dom;

namespace Tesserae
{
    public interface IComponent
    {
        HTMLElement Render();
    }
}
