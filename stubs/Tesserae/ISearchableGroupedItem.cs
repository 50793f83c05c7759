// Stand-in for the Tesserae UI library: an item of a SearchableGroupedList.
namespace Tesserae
{
    public interface ISearchableGroupedItem : ISearchableItem
    {
        string Group { get; }
    }
}
