/*
 * Positions for the search area: one of four sides, or Full.
 */
namespace Mosaik
{
    public enum SearchAreaPosition
    {
        Left, Right, Top, Bottom, Full
    }
}
