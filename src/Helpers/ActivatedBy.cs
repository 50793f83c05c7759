/*
 * NotActive is 0, so a default ActivatedBy reads as not active.
 */
namespace Mosaik.Helpers
{
    public enum ActivatedBy
    {
        NotActive,
        Keyboard,
        MouseOver
    }
}
