/*
 * Places an action may appear; SearchHitContextMenu is 0, the default.
 */
namespace Mosaik.Components
{
    public enum ShowActionOn
    {
        SearchHitContextMenu,
        OnlyDuringReview,
        NextToSearchHit,
        NextToSearchHitAsMenu,
        OnlyNextToSearchHitAsMenu,
    }
}
