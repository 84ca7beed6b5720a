// Stand-in for the Farseer Physics Engine 3.3 (FarseerPhysics.Common): vertex lists, small fixed arrays, vector helpers
// and rigid transforms for the small 2D rigid-body engine written from Cubicity's call sites.

using System;
using System.Collections.Generic;
using FarseerPhysics.Collision;
using Microsoft.Xna.Framework;

namespace FarseerPhysics.Common
{
    /// <summary>
    /// A polygon outline: a list of points.
    /// </summary>
    public class Vertices : List<Vector2>
    {
        /// <summary>
        /// Area centroid of the polygon (either winding).
        /// </summary>
        public Vector2 GetCentroid()
        {
            if (Count == 0)
                return Vector2.Zero;
            float area = 0;
            Vector2 sum = Vector2.Zero;
            Vector2 origin = this[0];
            for (int i = 1; i + 1 < Count; i++)
            {
                Vector2 e1 = this[i] - origin;
                Vector2 e2 = this[i + 1] - origin;
                float triangleArea = 0.5f * MathUtils.Cross(e1, e2);
                area += triangleArea;
                sum += triangleArea * (e1 + e2) / 3f;
            }
            if (Math.Abs(area) < Settings.Epsilon)
            {
                // Degenerate outline: fall back to the mean of the points.
                Vector2 mean = Vector2.Zero;
                foreach (Vector2 v in this)
                    mean += v;
                return mean / Count;
            }
            return origin + sum / area;
        }

        public void Translate(Vector2 offset) => Translate(ref offset);

        public void Translate(ref Vector2 offset)
        {
            for (int i = 0; i < Count; i++)
                this[i] += offset;
        }

        public void Scale(ref Vector2 scale)
        {
            for (int i = 0; i < Count; i++)
                this[i] *= scale;
        }

        /// <summary>
        /// Axis-aligned box around all the points.
        /// </summary>
        public AABB GetCollisionBox()
        {
            Vector2 lower = new Vector2(float.MaxValue);
            Vector2 upper = new Vector2(float.MinValue);
            foreach (Vector2 v in this)
            {
                lower = Vector2.Min(lower, v);
                upper = Vector2.Max(upper, v);
            }
            return new AABB(lower, upper);
        }
    }

    /// <summary>
    /// Two values held inline.
    /// </summary>
    public struct FixedArray2<T>
    {
        internal T Value0;
        internal T Value1;

        public T this[int index]
        {
            get { return index == 0 ? Value0 : (index == 1 ? Value1 : throw new IndexOutOfRangeException()); }
            internal set
            {
                if (index == 0)
                    Value0 = value;
                else if (index == 1)
                    Value1 = value;
                else
                    throw new IndexOutOfRangeException();
            }
        }
    }

    public static class MathUtils
    {
        /// <summary>
        /// Component-wise absolute value.
        /// </summary>
        public static Vector2 Abs(Vector2 v) => new Vector2(Math.Abs(v.X), Math.Abs(v.Y));

        internal static float Cross(Vector2 a, Vector2 b) => a.X * b.Y - a.Y * b.X;

        // Cross product of a scalar angular velocity with a vector: w x r.
        internal static Vector2 Cross(float w, Vector2 r) => new Vector2(-w * r.Y, w * r.X);

        // Unit normal on the right of the direction a -> b (outward for the engine's polygon winding).
        internal static Vector2 EdgeNormal(Vector2 a, Vector2 b)
        {
            Vector2 e = b - a;
            Vector2 n = new Vector2(e.Y, -e.X);
            float length = n.Length();
            return length > Settings.Epsilon ? n / length : Vector2.Zero;
        }

        internal static bool IsValid(Vector2 v) => float.IsFinite(v.X) && float.IsFinite(v.Y);
    }

    /// <summary>
    /// Position and rotation of a body frame.
    /// </summary>
    internal struct Transform
    {
        public Vector2 P;
        public float Cos;
        public float Sin;

        public Transform(Vector2 position, float angle)
        {
            P = position;
            Cos = (float)Math.Cos(angle);
            Sin = (float)Math.Sin(angle);
        }

        public Vector2 Rotate(Vector2 v) => new Vector2(Cos * v.X - Sin * v.Y, Sin * v.X + Cos * v.Y);

        public Vector2 InverseRotate(Vector2 v) => new Vector2(Cos * v.X + Sin * v.Y, -Sin * v.X + Cos * v.Y);

        public Vector2 Apply(Vector2 local) => P + Rotate(local);
    }
}
