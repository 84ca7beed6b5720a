using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using DrateDex;
using Microsoft.Xna.Framework.Input;


namespace Cubicity
{
    /// <summary>
    /// Determines the general direction of the character.
    /// </summary>
    public enum Direction
    {
        /// <summary>
        /// Right is 0, so an unset Direction field defaults to Right.
        /// </summary>
        Right,
        Left,
        Up,
        Down
    }
}
