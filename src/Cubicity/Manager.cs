/*
 * Base for game subsystems: each one advances by a time step in Update and renders in Draw.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;

namespace Cubicity
{
    abstract class Manager
    {
        public abstract void Update(float timeDelta);
        public abstract void Draw();
    }
}
