/*
 * Triangle is a GameObject subclass with no members of its own. Its empty parameterless
 * constructor leaves all behaviour to GameObject.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using FarseerPhysics;
using FarseerPhysics.Common;
using FarseerPhysics.Dynamics;
using FarseerPhysics.Dynamics.Contacts;
using FarseerPhysics.Dynamics.Joints;
using FarseerPhysics.Collision;
using FarseerPhysics.Collision.Shapes;
using FarseerPhysics.Common.Decomposition;
using FarseerPhysics.Factories;

using DrateDex;

namespace Cubicity
{
    class Triangle : GameObject
    {
        public Triangle()
        {
        }
    }
}
