/*
 * Carries one value of type T, set once in the constructor and read-only afterward.
 */
namespace Mosaik.Components
{
    public class GraphClickEvent<T>
    {
        public T NodeData { get; }

        public GraphClickEvent(T nodeData)
        {
            this.NodeData = nodeData;
        }
    }
}
