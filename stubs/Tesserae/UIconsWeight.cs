// Stand-in for the Tesserae UI library: the weight (font) of an interface icon.
namespace Tesserae
{
    public enum UIconsWeight
    {
        Regular,
        regular = Regular,
        Bold,
        Solid,
        None,
    }
}
