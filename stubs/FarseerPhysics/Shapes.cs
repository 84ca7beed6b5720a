// Stand-in for the Farseer Physics Engine 3.3 (FarseerPhysics.Collision.Shapes): the circle, convex polygon and edge
// shapes of the small 2D rigid-body engine written from Cubicity's call sites.

using System;
using System.Collections.Generic;
using System.Linq;
using FarseerPhysics.Collision;
using FarseerPhysics.Common;
using Microsoft.Xna.Framework;

namespace FarseerPhysics.Collision.Shapes
{
    internal enum ShapeType
    {
        // The order matters: in a mixed pair the shape with the higher type becomes the contact's FixtureA.
        Circle = 0,
        /// <summary>
        /// Farseer numbers these the other way round (Edge = 1, Polygon = 2, plus Unknown = -1 and
        /// Loop = 3). Here Polygon is 1 and Edge is 2, so in a mixed pair the edge, not the
        /// polygon, outranks the other shape.
        /// </summary>
        Polygon = 1,
        Edge = 2,
    }

    internal abstract class Shape
    {
        public abstract ShapeType ShapeType { get; }

        // Mass, centre of mass (local) and rotational inertia about the body origin for the given density.
        public abstract void ComputeMass(float density, out float mass, out Vector2 center, out float inertia);

        public abstract AABB ComputeAABB(Transform xf);

        public abstract bool TestPoint(Transform xf, Vector2 point);

        // Hit of the segment p1 -> p2 with the shape's boundary, entering from outside.
        public abstract bool RayCast(Transform xf, Vector2 p1, Vector2 p2, out float fraction, out Vector2 normal);

        // Smallest width, used to decide when a body moves fast enough to need a swept test.
        public abstract float MinExtent { get; }
    }

    internal sealed class CircleShape : Shape
    {
        public readonly Vector2 Position;
        public readonly float Radius;

        public CircleShape(Vector2 position, float radius)
        {
            Position = position;
            Radius = radius;
        }

        public override ShapeType ShapeType { get { return ShapeType.Circle; } }

        public override float MinExtent { get { return 2 * Radius; } }

        public override void ComputeMass(float density, out float mass, out Vector2 center, out float inertia)
        {
            mass = density * MathHelper.Pi * Radius * Radius;
            center = Position;
            inertia = mass * (0.5f * Radius * Radius + Position.LengthSquared());
        }

        public override AABB ComputeAABB(Transform xf)
        {
            Vector2 c = xf.Apply(Position);
            return new AABB(c - new Vector2(Radius), c + new Vector2(Radius));
        }

        public override bool TestPoint(Transform xf, Vector2 point) =>
            (point - xf.Apply(Position)).LengthSquared() <= Radius * Radius;

        public override bool RayCast(Transform xf, Vector2 p1, Vector2 p2, out float fraction, out Vector2 normal)
        {
            fraction = 0;
            normal = Vector2.Zero;
            Vector2 s = p1 - xf.Apply(Position);
            float b = s.LengthSquared() - Radius * Radius;
            Vector2 d = p2 - p1;
            float c = Vector2.Dot(s, d);
            float rr = d.LengthSquared();
            float sigma = c * c - rr * b;
            if (sigma < 0 || rr < Settings.Epsilon)
                return false;
            float a = -(c + (float)Math.Sqrt(sigma));
            if (a < 0 || a > rr)
                return false;
            fraction = a / rr;
            normal = Vector2.Normalize(s + fraction * d);
            return true;
        }
    }

    internal sealed class PolygonShape : Shape
    {
        public readonly Vector2[] Vertices;
        public readonly Vector2[] Normals;

        public PolygonShape(IList<Vector2> points)
        {
            Vertices = new Vector2[points.Count];
            points.CopyTo(Vertices, 0);
            float area = 0;
            for (int i = 0; i < Vertices.Length; i++)
                area += MathUtils.Cross(Vertices[i], Vertices[(i + 1) % Vertices.Length]);
            if (area < 0)
                Array.Reverse(Vertices);
            Normals = new Vector2[Vertices.Length];
            for (int i = 0; i < Vertices.Length; i++)
                Normals[i] = MathUtils.EdgeNormal(Vertices[i], Vertices[(i + 1) % Vertices.Length]);
        }

        public override ShapeType ShapeType { get { return ShapeType.Polygon; } }

        public override float MinExtent =>
            Normals.Min(n => Vertices.Max(v => Vector2.Dot(n, v)) - Vertices.Min(v => Vector2.Dot(n, v)));

        public override void ComputeMass(float density, out float mass, out Vector2 center, out float inertia)
        {
            // Triangle fan from the first vertex.
            Vector2 s = Vertices[0];
            float area = 0;
            float rotational = 0;
            Vector2 c = Vector2.Zero;
            for (int i = 1; i + 1 < Vertices.Length; i++)
            {
                Vector2 e1 = Vertices[i] - s;
                Vector2 e2 = Vertices[i + 1] - s;
                float d = MathUtils.Cross(e1, e2);
                float triangleArea = 0.5f * d;
                area += triangleArea;
                c += triangleArea * (e1 + e2) / 3f;
                float intX2 = e1.X * e1.X + e2.X * e1.X + e2.X * e2.X;
                float intY2 = e1.Y * e1.Y + e2.Y * e1.Y + e2.Y * e2.Y;
                rotational += (0.25f / 3f * d) * (intX2 + intY2);
            }
            mass = density * area;
            if (area > Settings.Epsilon)
                c /= area;
            center = c + s;
            // Inertia about s, moved to the body origin.
            inertia = density * rotational + mass * (center.LengthSquared() - c.LengthSquared());
        }

        /// <summary>
        /// Farseer adds the polygon radius (Settings.PolygonRadius) on every side of this box. This
        /// stub returns the bare box around the transformed vertices, and the skin is added only
        /// where Fixture grows the box.
        /// </summary>
        public override AABB ComputeAABB(Transform xf)
        {
            Vector2[] world = Array.ConvertAll(Vertices, xf.Apply);
            return new AABB(world.Aggregate(Vector2.Min), world.Aggregate(Vector2.Max));
        }

        public override bool TestPoint(Transform xf, Vector2 point)
        {
            Vector2 local = xf.InverseRotate(point - xf.P);
            return Enumerable.Range(0, Vertices.Length).All(i => Vector2.Dot(Normals[i], local - Vertices[i]) <= 0);
        }

        public override bool RayCast(Transform xf, Vector2 p1, Vector2 p2, out float fraction, out Vector2 normal)
        {
            fraction = 0;
            normal = Vector2.Zero;
            Vector2 a = xf.InverseRotate(p1 - xf.P);
            Vector2 d = xf.InverseRotate(p2 - p1);
            float lower = 0;
            float upper = 1;
            int index = -1;
            for (int i = 0; i < Vertices.Length; i++)
            {
                float numerator = Vector2.Dot(Normals[i], Vertices[i] - a);
                float denominator = Vector2.Dot(Normals[i], d);
                if (denominator == 0)
                {
                    if (numerator < 0)
                        return false;
                }
                else if (denominator < 0 && numerator < lower * denominator)
                {
                    lower = numerator / denominator;
                    index = i;
                }
                else if (denominator > 0 && numerator < upper * denominator)
                    upper = numerator / denominator;
                if (upper < lower)
                    return false;
            }
            if (index < 0)
                return false; // The ray starts inside the polygon.
            fraction = lower;
            normal = xf.Rotate(Normals[index]);
            return true;
        }

        public void GetWorld(Transform xf, out Vector2[] vertices, out Vector2[] normals)
        {
            vertices = new Vector2[Vertices.Length];
            normals = new Vector2[Vertices.Length];
            for (int i = 0; i < Vertices.Length; i++)
            {
                vertices[i] = xf.Apply(Vertices[i]);
                normals[i] = xf.Rotate(Normals[i]);
            }
        }
    }

    internal sealed class EdgeShape : Shape
    {
        public readonly Vector2 Vertex1;
        public readonly Vector2 Vertex2;

        public EdgeShape(Vector2 vertex1, Vector2 vertex2)
        {
            Vertex1 = vertex1;
            Vertex2 = vertex2;
        }

        public override ShapeType ShapeType { get { return ShapeType.Edge; } }

        public override float MinExtent { get { return 0; } }

        public override void ComputeMass(float density, out float mass, out Vector2 center, out float inertia)
        {
            mass = 0;
            center = 0.5f * (Vertex1 + Vertex2);
            inertia = 0;
        }

        /// <summary>
        /// As with polygons, Farseer grows the edge's box by the polygon radius. Here it is the
        /// exact box spanned by the two transformed end points, so a horizontal or vertical edge
        /// gives a box of zero height or width.
        /// </summary>
        public override AABB ComputeAABB(Transform xf)
        {
            Vector2 a = xf.Apply(Vertex1);
            Vector2 b = xf.Apply(Vertex2);
            return new AABB(Vector2.Min(a, b), Vector2.Max(a, b));
        }

        public override bool TestPoint(Transform xf, Vector2 point) => false;

        public override bool RayCast(Transform xf, Vector2 p1, Vector2 p2, out float fraction, out Vector2 normal)
        {
            fraction = 0;
            Vector2 v1 = xf.Apply(Vertex1);
            Vector2 v2 = xf.Apply(Vertex2);
            Vector2 e = v2 - v1;
            normal = MathUtils.EdgeNormal(v1, v2);
            Vector2 d = p2 - p1;
            float numerator = Vector2.Dot(normal, v1 - p1);
            float denominator = Vector2.Dot(normal, d);
            if (denominator == 0)
                return false;
            float t = numerator / denominator;
            if (t < 0 || t > 1)
                return false;
            Vector2 q = p1 + t * d;
            float rr = e.LengthSquared();
            if (rr == 0)
                return false;
            float s = Vector2.Dot(q - v1, e) / rr;
            if (s < 0 || s > 1)
                return false;
            fraction = t;
            if (numerator > 0)
                normal = -normal;
            return true;
        }

        // The edge as a two-sided, two-vertex polygon for the polygon clipper.
        public void GetWorld(Transform xf, out Vector2[] vertices, out Vector2[] normals)
        {
            Vector2 a = xf.Apply(Vertex1);
            Vector2 b = xf.Apply(Vertex2);
            Vector2 n = MathUtils.EdgeNormal(a, b);
            vertices = new[] { a, b };
            normals = new[] { n, -n };
        }
    }
}
