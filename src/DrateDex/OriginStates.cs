/*
 * Picks between two origin placements, LeftCorner and Middle; as the first member, LeftCorner has
 * value 0 and is the default.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.Graphics.PackedVector;
using Microsoft.Xna.Framework.Storage;


namespace DrateDex
{
    public enum OriginStates
    {
        LeftCorner,
        Middle
    };
}
