/*
 * A labeled item that can render itself as a component.
 */
using Tesserae;

namespace Mosaik.Components
{
    public interface IReviewItem
    {
        string Label { get; }
        IComponent Render();
    }
}
