// Stand-in for the Farseer Physics Engine 3.3 (FarseerPhysics.Common, .Common.PolygonManipulation and
// .Common.Decomposition): texture outlines, vertex reduction and convex decomposition for the small 2D rigid-body engine
// written from Cubicity's call sites.

using System;
using System.Collections.Generic;
using System.Linq;
using FarseerPhysics.Common.PolygonManipulation;
using Microsoft.Xna.Framework;

namespace FarseerPhysics.Common
{
    public static class PolygonTools
    {
        const uint AlphaTolerance = 20;
        const float HullTolerance = 1.5f;

        /// <summary>
        /// Outline, in pixel coordinates, of the first solid region (alpha >= 20) of a texture given as packed colours
        /// (alpha in the top byte) in row-major order. Holes are not traced.
        /// </summary>
        public static Vertices CreatePolygon(uint[] data, int width, bool holeDetection)
        {
            Vertices outline = new Vertices();
            int height = width > 0 ? data.Length / width : 0;
            int start = Array.FindIndex(data, 0, width * height, c => (c >> 24) >= AlphaTolerance);
            if (start < 0)
                return outline;

            // The region: solid pixels 8-connected to the first one.
            bool[] region = new bool[width * height];
            Stack<int> pending = new Stack<int>();
            pending.Push(start);
            region[start] = true;
            while (pending.Count > 0)
            {
                int index = pending.Pop();
                for (int ny = Math.Max(0, index / width - 1); ny <= Math.Min(height - 1, index / width + 1); ny++)
                {
                    for (int nx = Math.Max(0, index % width - 1); nx <= Math.Min(width - 1, index % width + 1); nx++)
                    {
                        int n = ny * width + nx;
                        if (!region[n] && (data[n] >> 24) >= AlphaTolerance)
                        {
                            region[n] = true;
                            pending.Push(n);
                        }
                    }
                }
            }

            // Walk the outer boundary along pixel corners, keeping the region on the right. Directions: east, south,
            // west, north. Seen from a corner heading in direction d, the pixel ahead-right is quadrant d and the pixel
            // ahead-left is quadrant d - 1. The first pixel's top-left corner is reached heading north.
            int[] dx = { 1, 0, -1, 0 };
            int[] dy = { 0, 1, 0, -1 };
            int[] qx = { 0, -1, -1, 0 };
            int[] qy = { 0, 0, -1, -1 };
            Func<int, int, int, bool> solid = (x, y, q) =>
            {
                x += qx[q];
                y += qy[q];
                return x >= 0 && y >= 0 && x < width && y < height && region[y * width + x];
            };
            int cx = start % width;
            int cy = start / width;
            int dir = 3;
            List<Vector2> corners = new List<Vector2>();
            do
            {
                int left = (dir + 3) % 4;
                int next = solid(cx, cy, left) ? left : (solid(cx, cy, dir) ? dir : (dir + 1) % 4);
                if (next != dir)
                    corners.Add(new Vector2(cx, cy));
                dir = next;
                cx += dx[dir];
                cy += dy[dir];
            }
            while (cx != start % width || cy != start / width);

            outline.AddRange(SimplifyTools.DouglasPeucker(corners, HullTolerance));
            return outline;
        }
    }
}

namespace FarseerPhysics.Common.PolygonManipulation
{
    public static class SimplifyTools
    {
        /// <summary>
        /// Drops every vertex closer than the distance to the previous vertex kept.
        /// </summary>
        public static Vertices ReduceByDistance(Vertices vertices, float distance)
        {
            Vertices result = new Vertices();
            float limit = distance * distance;
            foreach (Vector2 v in vertices)
            {
                if (result.Count == 0 || (v - result[result.Count - 1]).LengthSquared() >= limit)
                    result.Add(v);
            }
            while (result.Count > 3 && (result[result.Count - 1] - result[0]).LengthSquared() < limit)
                result.RemoveAt(result.Count - 1);
            if (result.Count < 3)
            {
                result.Clear();
                result.AddRange(vertices);
            }
            return result;
        }

        // Closed-outline Douglas-Peucker: keeps the vertices needed to stay within the tolerance of the outline.
        internal static List<Vector2> DouglasPeucker(List<Vector2> points, float tolerance)
        {
            int n = points.Count;
            if (n < 4)
                return new List<Vector2>(points);
            int far = Enumerable.Range(0, n).OrderByDescending(i => (points[i] - points[0]).LengthSquared()).First();
            bool[] keep = new bool[n + 1];
            keep[0] = keep[far] = true;
            Keep(points, 0, far, tolerance, keep);
            Keep(points, far, n, tolerance, keep);
            return Enumerable.Range(0, n).Where(i => keep[i]).Select(i => points[i]).ToList();
        }

        // Index points.Count stands for points[0] again, closing the outline.
        static void Keep(List<Vector2> points, int first, int last, float tolerance, bool[] keep)
        {
            Vector2 a = points[first % points.Count];
            Vector2 ab = points[last % points.Count] - a;
            float length = ab.Length();
            int worst = -1;
            float worstDistance = tolerance;
            for (int i = first + 1; i < last; i++)
            {
                Vector2 ap = points[i] - a;
                float d = length > Settings.Epsilon ? Math.Abs(MathUtils.Cross(ab, ap)) / length : ap.Length();
                if (d > worstDistance)
                {
                    worstDistance = d;
                    worst = i;
                }
            }
            if (worst < 0)
                return;
            keep[worst] = true;
            Keep(points, first, worst, tolerance, keep);
            Keep(points, worst, last, tolerance, keep);
        }
    }
}

namespace FarseerPhysics.Common.Decomposition
{
    public static class BayazitDecomposer
    {
        /// <summary>
        /// Splits a simple polygon into convex pieces of at most Settings.MaxPolygonVertices vertices: ear-clipping
        /// triangulation, then neighbouring pieces are merged while the union stays convex and small enough.
        /// </summary>
        public static List<Vertices> ConvexPartition(Vertices vertices)
        {
            List<Vertices> result = new List<Vertices>();
            List<Vector2> polygon = new List<Vector2>();
            foreach (Vector2 v in vertices)
            {
                if (polygon.Count == 0 || (v - polygon[polygon.Count - 1]).LengthSquared() > Settings.Epsilon)
                    polygon.Add(v);
            }
            while (polygon.Count > 1 && (polygon[0] - polygon[polygon.Count - 1]).LengthSquared() <= Settings.Epsilon)
                polygon.RemoveAt(polygon.Count - 1);
            if (polygon.Count < 3)
                return result;
            float size = Math.Max(polygon.Max(v => v.X) - polygon.Min(v => v.X),
                polygon.Max(v => v.Y) - polygon.Min(v => v.Y));
            float epsilon = 1e-6f * size * size;
            if (SignedArea(polygon) < 0)
                polygon.Reverse();

            // An outline may touch itself at a vertex (two lobes joined at a pixel corner): split it there.
            List<List<Vector2>> loops = new List<List<Vector2>>();
            SplitAtPinches(polygon, loops);
            foreach (List<Vector2> loop in loops.Where(l => l.Count >= 3 && SignedArea(l) > epsilon))
            {
                List<List<int>> pieces = Triangulate(loop, epsilon);
                Merge(loop, pieces, epsilon);
                foreach (List<int> piece in pieces)
                {
                    // Straight corners left by merging are dropped.
                    Vertices convex = new Vertices();
                    for (int k = 0; k < piece.Count; k++)
                    {
                        if (Math.Abs(Turn(loop, piece, k)) > epsilon)
                            convex.Add(loop[piece[k]]);
                    }
                    if (convex.Count >= 3)
                        result.Add(convex);
                }
            }
            return result;
        }

        static float SignedArea(List<Vector2> polygon)
        {
            float area = 0;
            for (int i = 0; i < polygon.Count; i++)
                area += MathUtils.Cross(polygon[i], polygon[(i + 1) % polygon.Count]);
            return area * 0.5f;
        }

        static void SplitAtPinches(List<Vector2> polygon, List<List<Vector2>> loops)
        {
            for (int i = 0; i < polygon.Count; i++)
            {
                int j = polygon.IndexOf(polygon[i], i + 1);
                if (j < 0)
                    continue;
                SplitAtPinches(polygon.GetRange(i, j - i), loops);
                SplitAtPinches(polygon.GetRange(j, polygon.Count - j).Concat(polygon.GetRange(0, i)).ToList(), loops);
                return;
            }
            loops.Add(polygon);
        }

        // Turn at corner k of a piece given as indices into the polygon: positive for a convex corner.
        static float Turn(List<Vector2> polygon, List<int> piece, int k)
        {
            int n = piece.Count;
            Vector2 a = polygon[piece[(k + n - 1) % n]];
            Vector2 b = polygon[piece[k]];
            return MathUtils.Cross(b - a, polygon[piece[(k + 1) % n]] - b);
        }

        static List<List<int>> Triangulate(List<Vector2> polygon, float epsilon)
        {
            List<List<int>> triangles = new List<List<int>>();
            List<int> ring = Enumerable.Range(0, polygon.Count).ToList();
            while (ring.Count > 3)
            {
                int ear = Enumerable.Range(0, ring.Count).FirstOrDefault(k => IsEar(polygon, ring, k, epsilon), -1);
                if (ear < 0)
                {
                    // Not quite simple (rounding): cut the sharpest convex corner anyway.
                    ear = Enumerable.Range(0, ring.Count).OrderByDescending(k => Turn(polygon, ring, k)).First();
                }
                int count = ring.Count;
                List<int> triangle = new List<int> { ring[(ear + count - 1) % count], ring[ear], ring[(ear + 1) % count] };
                if (Turn(polygon, triangle, 1) > epsilon)
                    triangles.Add(triangle);
                ring.RemoveAt(ear);
            }
            if (Turn(polygon, ring, 1) > epsilon)
                triangles.Add(ring);
            return triangles;
        }

        static bool IsEar(List<Vector2> polygon, List<int> ring, int k, float epsilon)
        {
            float turn = Turn(polygon, ring, k);
            if (Math.Abs(turn) <= epsilon)
                return true; // A straight or zero-area corner: removing it loses nothing.
            if (turn < 0)
                return false;
            int count = ring.Count;
            Vector2 a = polygon[ring[(k + count - 1) % count]];
            Vector2 b = polygon[ring[k]];
            Vector2 c = polygon[ring[(k + 1) % count]];
            foreach (int i in ring)
            {
                Vector2 p = polygon[i];
                if (p != a && p != b && p != c && MathUtils.Cross(b - a, p - a) >= 0 && MathUtils.Cross(c - b, p - b) >= 0 &&
                    MathUtils.Cross(a - c, p - c) >= 0)
                    return false;
            }
            return true;
        }

        // Merges pieces across shared edges while the union stays convex with at most MaxPolygonVertices corners.
        static void Merge(List<Vector2> polygon, List<List<int>> pieces, float epsilon)
        {
            for (bool merged = true; merged;)
            {
                merged = false;
                Dictionary<long, int> owners = new Dictionary<long, int>();
                for (int p = 0; p < pieces.Count; p++)
                {
                    for (int k = 0; k < pieces[p].Count; k++)
                        owners[EdgeKey(pieces[p][k], pieces[p][(k + 1) % pieces[p].Count])] = p;
                }
                for (int p = 0; p < pieces.Count && !merged; p++)
                {
                    List<int> piece = pieces[p];
                    for (int k = 0; k < piece.Count && !merged; k++)
                    {
                        // piece has edge a -> b, the neighbour has b -> a: join them across it.
                        int a = piece[k];
                        int b = piece[(k + 1) % piece.Count];
                        int q;
                        if (!owners.TryGetValue(EdgeKey(b, a), out q) || q == p)
                            continue;
                        List<int> other = pieces[q];
                        int j = other.IndexOf(b);
                        List<int> union = new List<int>();
                        for (int i = 0; i < piece.Count; i++)
                            union.Add(piece[(k + 1 + i) % piece.Count]);
                        for (int i = 0; i < other.Count - 2; i++)
                            union.Add(other[(j + 2 + i) % other.Count]);
                        int turns = Enumerable.Range(0, union.Count).Count(i => Turn(polygon, union, i) > epsilon);
                        bool convex = Enumerable.Range(0, union.Count).All(i => Turn(polygon, union, i) >= -epsilon);
                        if (convex && turns <= Settings.MaxPolygonVertices)
                        {
                            pieces[p] = union;
                            pieces.RemoveAt(q);
                            merged = true;
                        }
                    }
                }
            }
        }

        static long EdgeKey(int from, int to) => ((long)from << 32) | (uint)to;
    }
}
