/*
 * Plain data holder for one obstacle, with no behavior of its own: a Farseer body, a start and end
 * value plus a Y in world units, an axis flag that defaults to horizontal, a part count and a list
 * of positions.
 */
#region Using Statements
using System.Collections.Generic;
using FarseerPhysics.Collision;
using FarseerPhysics.Common;
using FarseerPhysics.Dynamics;
using FarseerPhysics.Dynamics.Contacts;
using FarseerPhysics.Factories;
using FarseerPhysics.Collision.Shapes;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
#endregion
namespace Cubicity
{
    #region Dynamic Obstacle
    class DynamicObstacle
    {
        #region Fields
        public int XStart, XEnd, Y;//World Values
        public bool Horizontal = true;//Axis
        public Body Body;//The Obstacle
        public int MiddleParts;
        public List<Vector2> Positions = new List<Vector2>();
        #endregion
    }
    #endregion
}
