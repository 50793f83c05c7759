// Stand-in for the Tesserae UI library: flex main-axis justification.
namespace Tesserae
{
    public enum ItemJustify { Normal, Start, End, Left, Right, Center, Between, SpaceBetween = Between, Space = Between, Around, Evenly, Stretch }
}
