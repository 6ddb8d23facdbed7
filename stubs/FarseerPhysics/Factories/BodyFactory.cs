// A small replacement written for Explodimals, standing in for the Farseer Physics Engine API
// (not Farseer's code): creation of the game's three kinds of body.

using System.Collections.Generic;
using Microsoft.Xna.Framework;
using FarseerPhysics.Collision.Shapes;
using FarseerPhysics.Common;
using FarseerPhysics.Dynamics;

namespace FarseerPhysics.Factories
{
    /// <summary>
    /// Builds each body from a single Shape passed to the Body constructor. Circles get their area
    /// from the radius. Compound polygon pieces are turned counter-clockwise, their areas are
    /// summed, and they are reduced to an outline of edges that no other piece shares. Loops become
    /// a list of their non-zero edges.
    /// </summary>
    public static class BodyFactory
    {
        public static Body CreateCircle(World world, float radius, float density, Vector2 position, object userData = null)
        {
            Shape shape = new Shape(ShapeType.Circle);
            shape.Radius = radius;
            shape.Area = MathHelper.Pi * radius * radius;
            // userData is never stored, here or in CreateCompoundPolygon, unlike Farseer, whose
            // factories hand it to the fixture they attach.
            return new Body(world, shape, density, position);
        }

        // A static body made of convex pieces (body-local coordinates); it collides along its outline.
        public static Body CreateCompoundPolygon(World world, List<Vertices> list, float density, Vector2 position, object userData)
        {
            Shape shape = new Shape(ShapeType.Polygon);
            shape.Pieces = new List<Vector2[]>();
            float area = 0;
            if (list != null)
            {
                foreach (Vertices piece in list)
                {
                    if (piece == null || piece.Count < 3)
                    {
                        continue;
                    }
                    Vector2[] points = piece.ToArray();
                    float signedArea = SignedArea(points);
                    if (signedArea < 0)
                    {
                        System.Array.Reverse(points);
                        signedArea = -signedArea;
                    }
                    area += signedArea;
                    shape.Pieces.Add(points);
                }
            }
            shape.Area = area;
            BuildOutline(shape);
            return new Body(world, shape, density, position);
        }

        // The closed border of a level: a static body whose edges join the vertices in order.
        public static Body CreateLoopShape(World world, Vertices vertices)
        {
            Shape shape = new Shape(ShapeType.Loop);
            List<Vector2> starts = new List<Vector2>();
            List<Vector2> ends = new List<Vector2>();
            int n = vertices == null ? 0 : vertices.Count;
            for (int i = 0; i < n && n > 1; i++)
            {
                Vector2 a = vertices[i];
                Vector2 b = vertices[(i + 1) % n];
                if (a != b)
                {
                    starts.Add(a);
                    ends.Add(b);
                }
            }
            shape.EdgeStart = starts.ToArray();
            shape.EdgeEnd = ends.ToArray();
            return new Body(world, shape, 0, Vector2.Zero);
        }

        private static float SignedArea(Vector2[] points)
        {
            float sum = 0;
            for (int i = 0; i < points.Length; i++)
            {
                Vector2 a = points[i] - points[0];
                Vector2 b = points[(i + 1) % points.Length] - points[0];
                sum += a.X * b.Y - b.X * a.Y;
            }
            return sum / 2;
        }

        // The outline is every piece edge not shared (in reverse) with another piece.
        private static void BuildOutline(Shape shape)
        {
            Dictionary<(Vector2, Vector2), int> open = new Dictionary<(Vector2, Vector2), int>();
            List<(Vector2, Vector2)> order = new List<(Vector2, Vector2)>();
            foreach (Vector2[] piece in shape.Pieces)
            {
                for (int i = 0; i < piece.Length; i++)
                {
                    Vector2 a = piece[i];
                    Vector2 b = piece[(i + 1) % piece.Length];
                    if (a == b)
                    {
                        continue;
                    }
                    int count;
                    if (open.TryGetValue((b, a), out count) && count > 0)
                    {
                        open[(b, a)] = count - 1;
                    }
                    else
                    {
                        open.TryGetValue((a, b), out count);
                        open[(a, b)] = count + 1;
                        order.Add((a, b));
                    }
                }
            }
            List<Vector2> starts = new List<Vector2>();
            List<Vector2> ends = new List<Vector2>();
            foreach ((Vector2, Vector2) edge in order)
            {
                int count = open[edge];
                if (count > 0)
                {
                    open[edge] = count - 1;
                    starts.Add(edge.Item1);
                    ends.Add(edge.Item2);
                }
            }
            shape.EdgeStart = starts.ToArray();
            shape.EdgeEnd = ends.ToArray();
        }
    }
}
