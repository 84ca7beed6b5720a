/*
 * Extends DynamicObstacle with YEnd, RowNumber and ColumnNumber fields and no behaviour of its
 * own.
 */
using FarseerPhysics.Dynamics;
using FarseerPhysics.Factories;
using Microsoft.Xna.Framework;
using DrateDex;


namespace Cubicity
{
    class DynamicReflectingObstacle : DynamicObstacle
    {
        public int YEnd;

        public int RowNumber;
        public int ColumnNumber;

        public DynamicReflectingObstacle()
            : base()
        {
        }

    }
}
