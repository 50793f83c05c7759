/*
 * Lists move directions: four spatial, sequential steps, ends, and page jumps.
 */
namespace Mosaik
{
    public enum MoveDirection
    {
        Left,
        Right,
        Up,
        Down,
        Previous,
        Next,
        First,
        LastSoFar,
        PreviousPage,
        NextPage,
    }
}
