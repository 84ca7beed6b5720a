// Stand-in for the Farseer Physics Engine 3.3 (FarseerPhysics.Factories): creates the bodies of the small 2D rigid-body
// engine written from Cubicity's call sites. Every body starts Static at the origin and joins the world at the next Step.

using System.Collections.Generic;
using FarseerPhysics.Collision.Shapes;
using FarseerPhysics.Common;
using FarseerPhysics.Dynamics;
using Microsoft.Xna.Framework;

namespace FarseerPhysics.Factories
{
    public static class BodyFactory
    {
        public static Body CreateBody(World world) => new Body(world);

        public static Body CreateRectangle(World world, float width, float height, float density)
        {
            Body body = new Body(world);
            float x = width / 2;
            float y = height / 2;
            Vector2[] corners = { new Vector2(-x, -y), new Vector2(x, -y), new Vector2(x, y), new Vector2(-x, y) };
            body.CreateFixture(new PolygonShape(corners), density, null);
            return body;
        }

        public static Body CreateCircle(World world, float radius, float density)
        {
            Body body = new Body(world);
            body.CreateFixture(new CircleShape(Vector2.Zero, radius), density, null);
            return body;
        }

        public static Body CreateEdge(World world, Vector2 start, Vector2 end)
        {
            Body body = new Body(world);
            body.CreateFixture(new EdgeShape(start, end), 0, null);
            return body;
        }

        /// <summary>
        /// One fixture per convex piece, each given the user data. The body stays Static.
        /// </summary>
        public static Body CreateCompoundPolygon(World world, List<Vertices> list, float density, object userData)
        {
            Body body = new Body(world);
            foreach (Vertices vertices in list)
            {
                if (vertices.Count >= 3)
                    body.CreateFixture(new PolygonShape(vertices), density, userData);
            }
            return body;
        }
    }
}
