/*
 * A DynamicObstacle carrying public data for a reset animation: an end Y, an animation number,
 * lists of positions and rotations, and a row and column number.
 */
namespace Cubicity
{
    using System.Collections.Generic;
    using Microsoft.Xna.Framework;

    internal class DynamicResettingObstacle : DynamicObstacle
    {
        public int YEnd;
        public int AnimationNumber;
        public List<Vector2> AnimationPositions = new List<Vector2>();
        public List<float> AnimationRotations = new List<float>();

        public int RowNumber;
        public int ColumnNumber;
    }
}
