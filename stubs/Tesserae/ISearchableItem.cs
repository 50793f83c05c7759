// Stand-in for the Tesserae UI library: an item of a SearchableList.
namespace Tesserae
{
    public interface ISearchableItem
    {
        bool IsMatch(string searchTerm);
        IComponent Render();
    }
}
