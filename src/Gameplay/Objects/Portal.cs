using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using DrateDex;

namespace Cubicity
{
    enum PortalDirection
    {
        Right,
        Left,
        Up,
        Down
    }
}
