// Stand-in for the Farseer Physics Engine 3.3 (FarseerPhysics.Collision): bounding boxes, contact manifolds and the
// narrow phase (SAT with clipping, circles, edges) of the small 2D rigid-body engine written from Cubicity's call sites.

using System;
using FarseerPhysics.Collision.Shapes;
using FarseerPhysics.Common;
using Microsoft.Xna.Framework;

namespace FarseerPhysics.Collision
{
    /// <summary>
    /// Axis-aligned bounding box.
    /// </summary>
    public struct AABB
    {
        public Vector2 LowerBound;
        public Vector2 UpperBound;

        public AABB(Vector2 lowerBound, Vector2 upperBound)
        {
            LowerBound = lowerBound;
            UpperBound = upperBound;
        }

        public static bool TestOverlap(ref AABB a, ref AABB b)
        {
            return !(b.LowerBound.X > a.UpperBound.X || b.LowerBound.Y > a.UpperBound.Y ||
                     a.LowerBound.X > b.UpperBound.X || a.LowerBound.Y > b.UpperBound.Y);
        }

        internal AABB Grow(float margin) => new AABB(LowerBound - new Vector2(margin), UpperBound + new Vector2(margin));

        internal static AABB Combine(AABB a, AABB b) =>
            new AABB(Vector2.Min(a.LowerBound, b.LowerBound), Vector2.Max(a.UpperBound, b.UpperBound));
    }

    /// <summary>
    /// One contact point, in world coordinates.
    /// </summary>
    internal struct ManifoldPoint
    {
        // Midway between the two surfaces.
        public Vector2 Position;
        // Negative when the shapes overlap.
        public float Separation;
        // Identifies the features that made the point, to carry impulses over to the next step.
        public int Id;
    }

    /// <summary>
    /// The contact points of two touching shapes and the normal from the contact's FixtureA to its FixtureB.
    /// </summary>
    public struct Manifold
    {
        internal Vector2 Normal;
        internal FixedArray2<ManifoldPoint> Points;
        internal int PointCount;

        internal void AddPoint(Vector2 position, float separation, int id)
        {
            ManifoldPoint point = new ManifoldPoint();
            point.Position = position;
            point.Separation = separation;
            point.Id = id;
            Points[PointCount++] = point;
        }
    }

    /// <summary>
    /// Builds manifolds for each pair of shape types. Shape A is never of a lower ShapeType than shape B.
    /// Points are produced where the gap is at most the given margin.
    /// </summary>
    internal static class Narrowphase
    {
        public static void Collide(Shape a, Transform xfA, Shape b, Transform xfB, float margin, ref Manifold manifold)
        {
            manifold.PointCount = 0;
            Vector2[] va, na, vb, nb;
            CircleShape circle = b as CircleShape;
            if (circle != null)
            {
                Vector2 center = xfB.Apply(circle.Position);
                CircleShape circleA = a as CircleShape;
                EdgeShape edge = a as EdgeShape;
                if (circleA != null)
                    CircleCircle(xfA.Apply(circleA.Position), circleA.Radius, center, circle.Radius, margin, ref manifold);
                else if (edge != null)
                    EdgeCircle(xfA.Apply(edge.Vertex1), xfA.Apply(edge.Vertex2), center, circle.Radius, margin, ref manifold);
                else
                {
                    ((PolygonShape)a).GetWorld(xfA, out va, out na);
                    PolygonCircle(va, na, center, circle.Radius, margin, ref manifold);
                }
                return;
            }
            if (b is EdgeShape)
                return; // Edges never collide with edges.
            ((PolygonShape)b).GetWorld(xfB, out vb, out nb);
            if (a is EdgeShape)
                ((EdgeShape)a).GetWorld(xfA, out va, out na);
            else
                ((PolygonShape)a).GetWorld(xfA, out va, out na);
            Polygons(va, na, vb, nb, margin, ref manifold);
        }

        static void CircleCircle(Vector2 ca, float ra, Vector2 cb, float rb, float margin, ref Manifold manifold)
        {
            Vector2 d = cb - ca;
            float distance = d.Length();
            if (distance - ra - rb > margin)
                return;
            Vector2 normal = distance > Settings.Epsilon ? d / distance : new Vector2(0, -1);
            manifold.Normal = normal;
            manifold.AddPoint(0.5f * (ca + ra * normal + cb - rb * normal), distance - ra - rb, 0);
        }

        static void PolygonCircle(Vector2[] v, Vector2[] n, Vector2 c, float r, float margin, ref Manifold manifold)
        {
            int face = 0;
            float separation = float.MinValue;
            for (int i = 0; i < v.Length; i++)
            {
                float s = Vector2.Dot(n[i], c - v[i]);
                if (s > r + margin)
                    return;
                if (s > separation)
                {
                    separation = s;
                    face = i;
                }
            }
            Vector2 v1 = v[face];
            Vector2 v2 = v[(face + 1) % v.Length];
            // Outside, the circle centre may be in the region of a vertex rather than of the face.
            Vector2 vertex = Vector2.Dot(c - v1, v2 - v1) <= 0 ? v1 : v2;
            if (separation <= Settings.Epsilon || Vector2.Dot(c - vertex, (v1 + v2) / 2 - vertex) > 0)
            {
                FaceCircle(n[face], c, r, separation, face, ref manifold);
                return;
            }
            Vector2 d = c - vertex;
            float distance = d.Length();
            if (distance - r > margin)
                return;
            manifold.Normal = d / distance;
            manifold.AddPoint(0.5f * (vertex + c - r * manifold.Normal), distance - r, 100 + face);
        }

        static void FaceCircle(Vector2 normal, Vector2 c, float r, float separation, int face, ref Manifold manifold)
        {
            manifold.Normal = normal;
            // Midway between the face (c - separation * n) and the circle's surface (c - r * n).
            manifold.AddPoint(c - 0.5f * (separation + r) * normal, separation - r, face);
        }

        static void EdgeCircle(Vector2 v1, Vector2 v2, Vector2 c, float r, float margin, ref Manifold manifold)
        {
            Vector2 e = v2 - v1;
            float ee = e.LengthSquared();
            float t = ee > 0 ? MathHelper.Clamp(Vector2.Dot(c - v1, e) / ee, 0, 1) : 0;
            Vector2 q = v1 + t * e;
            Vector2 d = c - q;
            float distance = d.Length();
            if (distance - r > margin)
                return;
            Vector2 normal = distance > Settings.Epsilon ? d / distance : MathUtils.EdgeNormal(v1, v2);
            manifold.Normal = normal;
            manifold.AddPoint(0.5f * (q + c - r * normal), distance - r, t <= 0 ? 0 : (t >= 1 ? 2 : 1));
        }

        // Largest separation of polygon 2 from the face planes of polygon 1.
        static float MaxSeparation(Vector2[] v1, Vector2[] n1, Vector2[] v2, out int edge)
        {
            edge = 0;
            float best = float.MinValue;
            for (int i = 0; i < v1.Length; i++)
            {
                float s = float.MaxValue;
                for (int j = 0; j < v2.Length; j++)
                    s = Math.Min(s, Vector2.Dot(n1[i], v2[j] - v1[i]));
                if (s > best)
                {
                    best = s;
                    edge = i;
                }
            }
            return best;
        }

        // Keeps the part of segment (p1, p2) where Dot(normal, p) <= offset; false if less than two points remain.
        static bool Clip(ref Vector2 p1, ref Vector2 p2, ref int id1, ref int id2, Vector2 normal, float offset, int clipId)
        {
            float d1 = Vector2.Dot(normal, p1) - offset;
            float d2 = Vector2.Dot(normal, p2) - offset;
            if (d1 > 0 && d2 > 0)
                return false;
            if (d1 * d2 < 0)
            {
                Vector2 p = p1 + d1 / (d1 - d2) * (p2 - p1);
                if (d1 > 0)
                {
                    p1 = p;
                    id1 = clipId;
                }
                else
                {
                    p2 = p;
                    id2 = clipId;
                }
            }
            return true;
        }

        static void Polygons(Vector2[] va, Vector2[] na, Vector2[] vb, Vector2[] nb, float margin, ref Manifold manifold)
        {
            int edgeA, edgeB;
            float separationA = MaxSeparation(va, na, vb, out edgeA);
            if (separationA > margin)
                return;
            float separationB = MaxSeparation(vb, nb, va, out edgeB);
            if (separationB > margin)
                return;

            // Reference face: prefer A's unless B's is clearly better.
            bool flip = separationB > 0.98f * separationA + 0.001f;
            Vector2[] rv = flip ? vb : va;
            Vector2[] rn = flip ? nb : na;
            Vector2[] iv = flip ? va : vb;
            Vector2[] inn = flip ? na : nb;
            int edge = flip ? edgeB : edgeA;
            Vector2 normal = rn[edge];

            // Incident face: the one most opposed to the reference normal.
            int incident = 0;
            float minDot = float.MaxValue;
            for (int i = 0; i < inn.Length; i++)
            {
                float d = Vector2.Dot(normal, inn[i]);
                if (d < minDot)
                {
                    minDot = d;
                    incident = i;
                }
            }
            Vector2 p1 = iv[incident];
            Vector2 p2 = iv[(incident + 1) % iv.Length];
            int id1 = incident;
            int id2 = (incident + 1) % iv.Length;

            Vector2 r1 = rv[edge];
            Vector2 r2 = rv[(edge + 1) % rv.Length];
            Vector2 tangent = r2 - r1;
            if (tangent.LengthSquared() < Settings.Epsilon)
                return;
            tangent.Normalize();
            if (!Clip(ref p1, ref p2, ref id1, ref id2, -tangent, -Vector2.Dot(tangent, r1), 16) ||
                !Clip(ref p1, ref p2, ref id1, ref id2, tangent, Vector2.Dot(tangent, r2), 17))
            {
                return;
            }

            manifold.Normal = flip ? -normal : normal;
            int baseId = (flip ? 1 << 16 : 0) | (edge << 8);
            float s1 = Vector2.Dot(normal, p1 - r1);
            if (s1 <= margin)
                manifold.AddPoint(p1 - 0.5f * s1 * normal, s1, baseId | id1);
            float s2 = Vector2.Dot(normal, p2 - r1);
            if (s2 <= margin)
                manifold.AddPoint(p2 - 0.5f * s2 * normal, s2, baseId | id2);
        }
    }
}
