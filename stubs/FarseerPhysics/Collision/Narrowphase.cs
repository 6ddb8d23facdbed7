// A small replacement written for Explodimals, standing in for the Farseer Physics Engine API
// (not Farseer's code): the distance tests between a circle and the other shapes.

using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace FarseerPhysics.Collision
{
    internal static class Narrowphase
    {
        // One contact point: Normal points from the other shape to the circle being tested
        // (from the first circle to the second for two circles); Separation < 0 means overlap.
        internal struct Hit
        {
            internal int Key;
            internal Vector2 Normal;
            internal Vector2 Point;
            internal float Separation;
        }

        internal static bool CircleCircle(Vector2 ca, float ra, Vector2 cb, float rb, float skin, out Hit hit)
        {
            hit = new Hit();
            Vector2 d = cb - ca;
            float reach = ra + rb + skin;
            float distSq = d.LengthSquared();
            if (!(distSq <= reach * reach))
            {
                return false;
            }
            float dist = (float)Math.Sqrt(distSq);
            Vector2 n = dist > 1e-9f ? d / dist : new Vector2(0, 1);
            hit.Normal = n;
            hit.Separation = dist - ra - rb;
            hit.Point = ca + n * (ra + hit.Separation / 2);
            return true;
        }

        // One edge of a level border: two-sided, the normal turned towards the circle.
        internal static bool CircleEdge(Vector2 c, float r, float skin, Vector2 a, Vector2 b, Vector2 edgeNormal, out Hit hit)
        {
            hit = new Hit();
            float t;
            Vector2 q = Closest(c, a, b, out t);
            Vector2 d = c - q;
            float reach = r + skin;
            float distSq = d.LengthSquared();
            if (!(distSq <= reach * reach))
            {
                return false;
            }
            float dist = (float)Math.Sqrt(distSq);
            hit.Normal = NormalTowards(c, a, q, t, dist, edgeNormal);
            hit.Point = q;
            hit.Separation = dist - r;
            return true;
        }

        // A polygon given by its outline edges; a circle whose centre is inside is pushed out
        // through the nearest edge.
        internal static void CircleOutline(Vector2 c, float r, float skin, Vector2[] ea, Vector2[] eb, Vector2[] en, List<Hit> hits)
        {
            float reach = r + skin;
            bool inside = false;
            for (int i = 0; i < ea.Length; i++)
            {
                Vector2 a = ea[i];
                Vector2 b = eb[i];
                if ((a.Y > c.Y) != (b.Y > c.Y) && c.X < a.X + (c.Y - a.Y) * (b.X - a.X) / (b.Y - a.Y))
                {
                    inside = !inside;
                }
            }
            int first = hits.Count;
            int nearest = -1;
            float nearestSq = float.MaxValue;
            Vector2 nearestPoint = Vector2.Zero;
            float nearestT = 0;
            for (int i = 0; i < ea.Length; i++)
            {
                Vector2 a = ea[i];
                Vector2 b = eb[i];
                if (!inside && (c.X + reach < Math.Min(a.X, b.X) || c.X - reach > Math.Max(a.X, b.X)
                    || c.Y + reach < Math.Min(a.Y, b.Y) || c.Y - reach > Math.Max(a.Y, b.Y)))
                {
                    continue;
                }
                float t;
                Vector2 q = Closest(c, a, b, out t);
                float distSq = (c - q).LengthSquared();
                if (inside)
                {
                    if (distSq < nearestSq)
                    {
                        nearestSq = distSq;
                        nearest = i;
                        nearestPoint = q;
                        nearestT = t;
                    }
                    continue;
                }
                if (!(distSq <= reach * reach))
                {
                    continue;
                }
                bool repeated = false;
                for (int k = first; k < hits.Count; k++)
                {
                    if (hits[k].Point == q)
                    {
                        repeated = true;
                        break;
                    }
                }
                if (!repeated)
                {
                    float dist = (float)Math.Sqrt(distSq);
                    Hit hit = new Hit();
                    hit.Key = i;
                    hit.Point = q;
                    hit.Separation = dist - r;
                    hit.Normal = NormalTowards(c, a, q, t, dist, en[i]);
                    hits.Add(hit);
                }
            }
            if (inside && nearest >= 0)
            {
                float dist = (float)Math.Sqrt(nearestSq);
                Hit hit = new Hit();
                hit.Key = nearest;
                hit.Point = nearestPoint;
                hit.Separation = -(r + dist);
                hit.Normal = -NormalTowards(c, ea[nearest], nearestPoint, nearestT, dist, en[nearest]);
                hits.Add(hit);
            }
        }

        private static Vector2 Closest(Vector2 c, Vector2 a, Vector2 b, out float t)
        {
            Vector2 ab = b - a;
            float lengthSq = ab.LengthSquared();
            t = lengthSq > 0 ? Vector2.Dot(c - a, ab) / lengthSq : 0;
            if (t <= 0)
            {
                t = 0;
                return a;
            }
            if (t >= 1)
            {
                t = 1;
                return b;
            }
            return a + ab * t;
        }

        // Unit normal from the edge towards c: the edge's own normal (exact) when c faces the edge's
        // inside, otherwise the direction from the nearest end to c.
        private static Vector2 NormalTowards(Vector2 c, Vector2 a, Vector2 q, float t, float dist, Vector2 edgeNormal)
        {
            if ((t > 0 && t < 1) || dist <= 1e-7f)
            {
                return Vector2.Dot(edgeNormal, c - a) < 0 ? -edgeNormal : edgeNormal;
            }
            return (c - q) / dist;
        }
    }
}
