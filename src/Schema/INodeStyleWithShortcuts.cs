/*
 * Anything that exposes a style's shortcut strings as an array.
 */
namespace Mosaik.Schema
{
    public interface INodeStyleWithShortcuts
    {
        string[] Shortcuts { get; }
    }
}
