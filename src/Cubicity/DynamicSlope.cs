using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using DrateDex;
using FarseerPhysics.Dynamics;

namespace Cubicity
{
    /// <summary>
    /// A slope that isn't static.
    /// </summary>
    class DynamicSlope : DynamicObstacle
    {
        /// <summary>
        /// A public field, so callers read and set it directly.
        /// </summary>
        public float rotation;
    }
}
