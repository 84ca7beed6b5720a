/*
 * Collision result: none, or which single direction of movement to block.
 */
namespace Cubicity
{
    public enum ObjectsCollideStates
    {
        NoCollision,
        DontMoveRight,
        DontMoveLeft,
        DontMoveUp,
        DontMoveDown
    }
}
