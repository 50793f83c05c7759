/*
 * Lists the named backgrounds plus None, which comes last; values follow declaration order from 0,
 * so None has the highest value.
 */
namespace Mosaik
{
    public enum Backgrounds
    {
        Breeze,
        Candy,
        Mantle,
        Titanium,
        Meadow,
        Algae,
        Raindrop,
        Orange,
        Pacific,
        Berry,
        Moonlight,
        Flames,
        Shifter,
        Expresso,
        Crimsom,
        Rainbow_Blue,
        Corporate,
        Aubergine,
        Sunset2,
        Timber,
        Dark_Nights,
        Zucchini,
        Piggy,
        None
    }
}
