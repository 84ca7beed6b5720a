/*
 * Extends GameObject with an empty constructor and adds nothing of its own.
 */
using FarseerPhysics.Dynamics;
using FarseerPhysics.Collision;
using FarseerPhysics.Factories;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using DrateDex;
namespace Cubicity
{
    class Stick : GameObject
    {
        public Stick()
        {
        }
    }
}
