// A small replacement written for Explodimals, standing in for the Farseer Physics Engine API
// (not Farseer's code): a list of polygon points.

using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace FarseerPhysics.Common
{
    public class Vertices : List<Vector2>
    {
        public Vertices()
        {
        }

        public Vertices(int capacity)
            : base(capacity)
        {
        }

        // Area-weighted centroid of the closed polygon (either winding); the plain average if it has no area.
        public Vector2 GetCentroid()
        {
            int n = Count;
            if (n == 0)
            {
                return Vector2.Zero;
            }
            Vector2 origin = this[0];
            double area = 0;
            double cx = 0;
            double cy = 0;
            for (int i = 0; i < n; i++)
            {
                Vector2 a = this[i] - origin;
                Vector2 b = this[(i + 1) % n] - origin;
                double cross = (double)a.X * b.Y - (double)b.X * a.Y;
                area += cross;
                cx += (a.X + b.X) * cross;
                cy += (a.Y + b.Y) * cross;
            }
            if (Math.Abs(area) < 1e-12)
            {
                Vector2 sum = Vector2.Zero;
                for (int i = 0; i < n; i++)
                {
                    sum += this[i];
                }
                return sum / n;
            }
            return origin + new Vector2((float)(cx / (3 * area)), (float)(cy / (3 * area)));
        }

        public void Translate(ref Vector2 value)
        {
            for (int i = 0; i < Count; i++)
            {
                this[i] += value;
            }
        }

        public void Scale(ref Vector2 value)
        {
            for (int i = 0; i < Count; i++)
            {
                this[i] *= value;
            }
        }
    }
}
