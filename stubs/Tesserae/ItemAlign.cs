// Stand-in for the Tesserae UI library: flex cross-axis alignment.
namespace Tesserae
{
    public enum ItemAlign { Auto, Stretch, Baseline, Start, Center, End }
}
