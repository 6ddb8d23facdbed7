// A small replacement written for Explodimals, standing in for the Farseer Physics Engine API
// (not Farseer's code): splitting a simple polygon into convex pieces (ear clipping, then merging
// neighbouring triangles while the union stays convex). Pieces share exact vertex values.

using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using FarseerPhysics.Common;

namespace FarseerPhysics.Common.Decomposition
{
    /// <summary>
    /// Unlike Farseer's TriangulationAlgorithm, which offers several decompositions, this stub's
    /// enum has only Bayazit.
    /// </summary>
    public enum TriangulationAlgorithm
    {
        Bayazit
    }

    public static class Triangulate
    {
        // Convex pieces, each of positive signed area, whose union is the polygon (any winding accepted).
        public static List<Vertices> ConvexPartition(Vertices vertices, TriangulationAlgorithm algorithm)
        {
            // The algorithm argument is ignored here: the stub always uses ear clipping followed
            // by merging, whereas Farseer picks the decomposer from this argument.
            List<Vertices> result = new List<Vertices>();
            List<Vector2> points = Clean(vertices);
            if (points.Count < 3)
            {
                return result;
            }
            if (SignedArea(points) < 0)
            {
                points.Reverse();
            }
            List<List<int>> pieces = Merge(points, EarClip(points));
            foreach (List<int> piece in pieces)
            {
                Vertices v = new Vertices(piece.Count);
                foreach (int i in piece)
                {
                    v.Add(points[i]);
                }
                result.Add(v);
            }
            return result;
        }

        private static double Cross(Vector2 o, Vector2 a, Vector2 b)
        {
            return ((double)a.X - o.X) * ((double)b.Y - o.Y) - ((double)a.Y - o.Y) * ((double)b.X - o.X);
        }

        private static double SignedArea(List<Vector2> points)
        {
            double sum = 0;
            for (int i = 0; i < points.Count; i++)
            {
                sum += Cross(points[0], points[i], points[(i + 1) % points.Count]);
            }
            return sum / 2;
        }

        // Drops repeated points and points in a straight line with (or folding back onto) their neighbours.
        private static List<Vector2> Clean(Vertices vertices)
        {
            List<Vector2> points = new List<Vector2>();
            if (vertices == null)
            {
                return points;
            }
            foreach (Vector2 v in vertices)
            {
                if (!float.IsNaN(v.X) && !float.IsNaN(v.Y) && !float.IsInfinity(v.X) && !float.IsInfinity(v.Y))
                {
                    points.Add(v);
                }
            }
            bool changed = true;
            while (changed && points.Count >= 3)
            {
                changed = false;
                for (int i = 0; i < points.Count && points.Count >= 3; i++)
                {
                    int n = points.Count;
                    Vector2 prev = points[(i + n - 1) % n];
                    Vector2 cur = points[i];
                    Vector2 next = points[(i + 1) % n];
                    if (cur == next || Cross(prev, cur, next) == 0)
                    {
                        points.RemoveAt(i);
                        i--;
                        changed = true;
                    }
                }
            }
            return points;
        }

        // Triangles (as vertex indices, positive area) covering the polygon.
        private static List<List<int>> EarClip(List<Vector2> points)
        {
            List<List<int>> triangles = new List<List<int>>();
            List<int> ring = new List<int>();
            for (int i = 0; i < points.Count; i++)
            {
                ring.Add(i);
            }
            int start = 0;
            while (ring.Count > 3)
            {
                int n = ring.Count;
                int chosen = -1;
                for (int k = 0; k < n && chosen < 0; k++)
                {
                    int j = (start + k) % n;
                    if (IsEar(points, ring, j))
                    {
                        chosen = j;
                    }
                }
                if (chosen < 0)
                {
                    // Not a simple polygon: cut off the most convex corner anyway so this always ends.
                    double best = double.MinValue;
                    for (int j = 0; j < n; j++)
                    {
                        double c = Cross(points[ring[(j + n - 1) % n]], points[ring[j]], points[ring[(j + 1) % n]]);
                        if (c > best)
                        {
                            best = c;
                            chosen = j;
                        }
                    }
                    if (best < 0)
                    {
                        ring.RemoveAt(chosen);
                        start = chosen % ring.Count;
                        continue;
                    }
                }
                triangles.Add(new List<int> { ring[(chosen + n - 1) % n], ring[chosen], ring[(chosen + 1) % n] });
                ring.RemoveAt(chosen);
                start = chosen % ring.Count;
            }
            if (Cross(points[ring[0]], points[ring[1]], points[ring[2]]) >= 0)
            {
                triangles.Add(new List<int> { ring[0], ring[1], ring[2] });
            }
            return triangles;
        }

        private static bool IsEar(List<Vector2> points, List<int> ring, int j)
        {
            int n = ring.Count;
            Vector2 a = points[ring[(j + n - 1) % n]];
            Vector2 b = points[ring[j]];
            Vector2 c = points[ring[(j + 1) % n]];
            if (Cross(a, b, c) <= 0)
            {
                return false;
            }
            for (int k = 0; k < n; k++)
            {
                Vector2 p = points[ring[k]];
                if (p == a || p == b || p == c)
                {
                    continue;
                }
                if (Cross(a, b, p) >= 0 && Cross(b, c, p) >= 0 && Cross(c, a, p) >= 0)
                {
                    return false;
                }
            }
            return true;
        }

        // Joins pieces across a shared edge while the joined piece stays convex.
        private static List<List<int>> Merge(List<Vector2> points, List<List<int>> pieces)
        {
            Dictionary<(int, int), int> owner = new Dictionary<(int, int), int>();
            for (int p = 0; p < pieces.Count; p++)
            {
                SetOwner(owner, pieces[p], p);
            }
            bool[] gone = new bool[pieces.Count];
            for (int p = 0; p < pieces.Count; p++)
            {
                if (gone[p])
                {
                    continue;
                }
                bool merged = true;
                while (merged)
                {
                    merged = false;
                    List<int> piece = pieces[p];
                    for (int e = 0; e < piece.Count && !merged; e++)
                    {
                        int a = piece[e];
                        int b = piece[(e + 1) % piece.Count];
                        int q;
                        if (!owner.TryGetValue((b, a), out q) || q == p || gone[q])
                        {
                            continue;
                        }
                        List<int> joined = Join(piece, e, pieces[q], b, a);
                        if (joined != null && IsConvexAt(points, joined, 0) && IsConvexAt(points, joined, piece.Count - 1))
                        {
                            owner.Remove((a, b));
                            owner.Remove((b, a));
                            pieces[p] = joined;
                            gone[q] = true;
                            SetOwner(owner, joined, p);
                            merged = true;
                        }
                    }
                }
            }
            List<List<int>> result = new List<List<int>>();
            for (int p = 0; p < pieces.Count; p++)
            {
                if (!gone[p])
                {
                    result.Add(pieces[p]);
                }
            }
            return result;
        }

        private static void SetOwner(Dictionary<(int, int), int> owner, List<int> piece, int p)
        {
            for (int i = 0; i < piece.Count; i++)
            {
                owner[(piece[i], piece[(i + 1) % piece.Count])] = p;
            }
        }

        // piece has edge a->b at index e; other has edge b->a. Returns the outline of their union.
        private static List<int> Join(List<int> piece, int e, List<int> other, int b, int a)
        {
            int start = other.IndexOf(a);
            if (start < 0 || other[(start + other.Count - 1) % other.Count] != b)
            {
                return null;
            }
            List<int> joined = new List<int>();
            // Walk piece from b round to a, then other from after a round to before b.
            for (int i = 1; i <= piece.Count; i++)
            {
                joined.Add(piece[(e + i) % piece.Count]);
            }
            for (int i = 1; i < other.Count - 1; i++)
            {
                joined.Add(other[(start + i) % other.Count]);
            }
            return joined;
        }

        // Only the two corners where the pieces meet can have become reflex.
        private static bool IsConvexAt(List<Vector2> points, List<int> piece, int i)
        {
            int n = piece.Count;
            return Cross(points[piece[(i + n - 1) % n]], points[piece[i]], points[piece[(i + 1) % n]]) >= 0;
        }
    }
}
