/*
 * Plain game object type whose only addition is an IsEndCube flag, false unless its creator sets
 * it.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using FarseerPhysics.Factories;
using FarseerPhysics.Dynamics;
using FarseerPhysics.Dynamics.Contacts;
using FarseerPhysics.Collision.Shapes;

namespace Cubicity
{
    class Cube : GameObject
    {
        public bool IsEndCube = false;
    }
}
