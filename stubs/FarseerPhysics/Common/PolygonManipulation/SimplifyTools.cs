// A small replacement written for Explodimals, standing in for the Farseer Physics Engine API
// (not Farseer's code): polygon outline simplification.

using FarseerPhysics.Common;

namespace FarseerPhysics.Common.PolygonManipulation
{
    public static class SimplifyTools
    {
        // Returns a copy of the closed outline without the vertices whose successor is closer than distance.
        public static Vertices ReduceByDistance(Vertices vertices, float distance)
        {
            Vertices result = new Vertices(vertices.Count);
            int n = vertices.Count;
            if (n < 3)
            {
                result.AddRange(vertices);
                return result;
            }
            float limit = distance * distance;
            for (int i = 0; i < n; i++)
            {
                if ((vertices[(i + 1) % n] - vertices[i]).LengthSquared() >= limit)
                {
                    result.Add(vertices[i]);
                }
            }
            return result;
        }
    }
}
