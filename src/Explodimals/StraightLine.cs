/*
 * Implements a straight segment for the Line hierarchy, with a cached length and the geometry
 * queries the base class declares. passThrough counts crossings from l2.start, using an exact
 * segment test near the segment and a rightward horizontal-ray test elsewhere. intersects and
 * intersectPoint handle line pairs directly and hand Arc cases to Arc or special-case them.
 * Distance gives the offset to the nearest point, and intersectCircle builds on it. The drawing
 * methods stamp textures along the segment.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input.Touch;
using FarseerPhysics;
using System.Xml.Serialization;

using Microsoft.Xna.Framework.Storage;
using Microsoft.Xna.Framework.Input;


namespace Explodimals
{
    /// <summary>
    /// Both constructors call findLength, because intersectCircle, intersectPoint and the Draw
    /// loops all read the cached length.
    /// </summary>
    class StraightLine : Line
    {
        public StraightLine(float x1, float y1, float x2, float y2)
        {
            start = new Vector2(x1, y1);
            end = new Vector2(x2, y2);
            findLength();

        }

        public StraightLine(Vector2 v1, Vector2 v2)
        {
            start = v1;
            end = v2;
            findLength();
        }

        public override Line copy()
        {
            Line l = new StraightLine(start, end);
            return l;
        }

        public override void findLength()
        {
            Vector2 v = end - start;
            length = v.Length();
        }

        public override Vector2 mid()
        {
            return (end + start) / 2;
        }

        public Vector2 direction()
        {
            Vector2 v = end - start;
            v.Normalize();
            return v;
        }

        public override Vector2 normal()
        {
            Vector2 d = end - start;
            d.Normalize();
            // This rotates the direction a quarter turn; for example, direction (1, 0) gives
            // normal (0, -1).
            Vector2 n = new Vector2(d.Y, -d.X);
            return n;
        }

        /// <summary>
        /// These bounding-box edges are used only by passThrough2.
        /// </summary>
        float Left()
        {
            return Math.Min(start.X, end.X);
        }
        float Right()
        {
            return Math.Max(start.X, end.X);
        }
        float Top()
        {
            return Math.Min(start.Y, end.Y);
        }
        float Bottom()
        {
            return Math.Max(start.Y, end.Y);
        }


        /// <summary>
        /// Returns 1 or 0 so that callers can sum crossings over several segments.
        /// </summary>
        public override int passThrough(StraightLine l2)
        {
            if (passThrough2(l2))
                return 1;
            else
                return 0;
        }

        bool passThrough2(StraightLine l2)
        {
            //have to check if l2.start is between us
            Rectangle r = new Rectangle((int)Left() - 1, (int)Top() - 1, (int)(Right() - (int)Left()) + 2, (int)(Bottom() - (int)Top()) + 2);
            // The bounding box is truncated to ints and widened by 1 pixel on each side, so
            // near-horizontal or near-vertical segments still get a usable box. Inside the box,
            // the exact intersects test against l2 decides.
            if (r.Contains((int)l2.start.X, (int)l2.start.Y))
            {
                if (intersects(l2))
                {
                    // When l2.start is level with an endpoint, the crossing counts only if that
                    // endpoint has the smaller Y of the two. A vertex that a path passes straight
                    // through is therefore counted once, and a turning-point vertex is counted
                    // zero or two times.
                    if (l2.start.Y == start.Y)
                        return (end.Y > start.Y);
                    else if (l2.start.Y == end.Y)
                        return (start.Y > end.Y);
                    else
                        return true;
                }
            }
            else
            {
                // Outside the box, the segment counts as crossed by a rightward ray from l2.start
                // when it spans that Y. This test only checks that some endpoint lies right of
                // l2.start; it does not check where the segment meets that Y.
                if (start.Y <= l2.start.Y && end.Y >= l2.start.Y) //if start is contained between us in Y axis
                {
                    if (start.X > l2.start.X || end.X > l2.start.X)  //and if at least one of us is to the right of l2
                    {
                        if (l2.start.Y == start.Y) //start of line
                            return (end.Y > start.Y);
                        else if (l2.start.Y == end.Y) //end of line
                            return (start.Y > end.Y);
                        else
                            return true;
                    }
                }
                else if (start.Y >= l2.start.Y && end.Y <= l2.start.Y)       //if start is contained between us in Y axis
                {
                    if (start.X > l2.start.X || end.X > l2.start.X)   //and if at least one of us is to the right of l2
                    {
                        if (l2.start.Y == start.Y)
                            return (end.Y > start.Y);
                        else if (l2.start.Y == end.Y)
                            return (start.Y > end.Y);
                        else
                            return true;
                    }
                }

            }
            return false;
        }

        public override bool intersects(Line l2)
        {
            if (l2.GetType().Name == "Arc")
            {
                return l2.intersects(this);
            }

            // d is the cross-product denominator of the two parametric lines. Parallel or
            // collinear pairs give 0 and count as no intersection.
            float d = (l2.end.Y - l2.start.Y) * (end.X - start.X) - (l2.end.X - l2.start.X) * (end.Y - start.Y);
            if (d == 0)
                return false;
            float ua = ((l2.end.X - l2.start.X) * (start.Y - l2.start.Y) - (l2.end.Y - l2.start.Y) * (start.X - l2.start.X)) / d;
            float ub = ((end.X - start.X) * (start.Y - l2.start.Y) - (end.Y - start.Y) * (start.X - l2.start.X)) / d;

            // ua is the fraction along this segment and ub the fraction along l2. Both bounds are
            // inclusive, so touching ends count. For example, (0,0)-(2,0) against (1,-1)-(1,1)
            // gives d = 4 and ua = ub = 0.5.
            if (ua >= 0 && ua <= 1 && ub >= 0 && ub <= 1)
                return true;
            return false;
        }

        public override string ToString()
        {
            string s = "";
            s += Level.Vector2ToString(start) + ",";
            s += Level.Vector2ToString(end);

            return s;
        }

        public override Vector2[] intersectCircle(Vector2 cent, float rad)
        {
            // nearest is the offset from cent to the closest point of the segment. If that point
            // is farther than rad, the circle misses.
            Vector2 nearest = Distance(cent);
            if (nearest.Length() > rad)
                return new Vector2[] { };

            int intersectPoints = 0;

            float sLen = (start - cent).Length();
            float eLen = (end - cent).Length();

            // Endpoints are classified as follows: both inside means no boundary crossing; start
            // inside gives one exit (1); end inside gives one entry (-1); both outside leaves two
            // candidates (2). An endpoint exactly on the circle counts as outside.
            if (sLen < rad)
            {
                if (eLen < rad)
                    return new Vector2[] { };

                else
                    intersectPoints = 1;
            }
            else
            { //sLen > rad
                if (eLen < rad)
                    intersectPoints = -1;
                else
                    intersectPoints = 2;
            }

            // When the closest point is an endpoint, the segment is extended by rad on that side,
            // and the closest point is recomputed on the extended segment. Because the endpoint is
            // within rad of the centre, this extension always reaches the perpendicular foot.
            if (cent + nearest == start) //on outside of line end
            {
                //make line slightly longer at the start
                Vector2 slighterLine = end - start;
                slighterLine.Normalize();
                slighterLine *= rad;
                Line slightL = new StraightLine(start - slighterLine, end);
                nearest = slightL.Distance(cent);
            }
            else if (cent + nearest == end)
            {
                //make line slightly longer at the end
                Vector2 slighterLine = end - start;
                slighterLine.Normalize();
                slighterLine *= rad;
                Line slightL = new StraightLine(start, end + slighterLine);
                nearest = slightL.Distance(cent);

            }

            // This is the half-chord from Pythagoras; for example, rad 5 and perpendicular
            // distance 3 give 4.
            float oppSideBits = (float)Math.Sqrt(rad * rad - nearest.LengthSquared());

            // p1 lies toward start (the entry point) and p2 lies toward end (the exit point).
            Vector2 p1 = start - end;
            p1.Normalize();
            p1 *= oppSideBits;

            Vector2 p2 = -p1;

            p1 += cent + nearest;
            p2 += cent + nearest;

            //now check if the points are within the segment
            if ((p1 - start).Length() > length || (p1 - end).Length() > length)
            {
                // A point is on the segment only if it is within length of both ends. If p1 is
                // off, two candidates drop to p2 alone, and an entry-only case returns nothing.
                if (intersectPoints == 2)
                    intersectPoints = 1;

                else if (intersectPoints == -1)
                    return new Vector2[] { };

            }
            // If p2 is off, two candidates drop to p1 alone, and an exit-only case returns
            // nothing. When both points are off, the p1 check turns 2 into 1 and this check then
            // returns empty.
            if ((p2 - start).Length() > length || (p2 - end).Length() > length)
            {
                if (intersectPoints == 2)
                    intersectPoints = -1;

                else if (intersectPoints == 1)
                    return new Vector2[] { };

            }

            if (intersectPoints == -1)
                return new Vector2[] { p1 };
            if (intersectPoints == 1)
                return new Vector2[] { p2 };
            return new Vector2[] { p1, p2 };
        }

        public override Line StopAt(Vector2 v)
        {
            Line l = new StraightLine(start, v);
            return l;
        }

        public override Line StartAt(Vector2 v)
        {
            Line l = new StraightLine(v, end);
            return l;
        }

        public override Line StartStopAt(Vector2 st, Vector2 stop)
        {
            Line l = new StraightLine(st, stop);
            return l;
        }

        public override float intersectPoint(Line l2)
        {
            // For an Arc, a horizontal line at start.Y is intersected with the circle. Each hit
            // inside the arc is measured along X from start and divided by length. The smaller
            // valid fraction wins, and -1 means no hit.
            if (l2.GetType().Name == "Arc")
            {
                float percent = -1;
                if (start.X < ((Arc)l2).centre.X + ((Arc)l2).radius)
                {
                    float l = start.Y - ((Arc)l2).centre.Y;
                    if (l < ((Arc)l2).radius)
                    {
                        // ll is the half-chord at vertical distance l from the centre, so p1 and
                        // p2 are the left and right hits.
                        float ll = (float)Math.Sqrt(((Arc)l2).radius * ((Arc)l2).radius - l * l);
                        Vector2 p1 = ((Arc)l2).centre + new Vector2(-ll, l);
                        Vector2 p2 = ((Arc)l2).centre + new Vector2(ll, l);

                        if (p1.X >= start.X)
                        {
                            if (((Arc)l2).withinArc(p1))
                            {
                                float l4 = p1.X - start.X;
                                percent = l4 / length;
                            }
                        }
                        if (p2.X <= end.X && p2.X >= start.X)
                        {
                            if (((Arc)l2).withinArc(p2))
                            {
                                float l3 = p2.X - start.X;
                                float p = l3 / length;
                                if (p < percent || percent == -1)
                                    percent = p;
                            }
                        }
                    }

                }
                return percent;
            }
            // Unlike the Arc branch, the value returned is the unbounded fraction along l2, not
            // along this line. Parallel lines return -1.
            float m = (l2.end.Y - l2.start.Y) * (end.X - start.X) - (l2.end.X - l2.start.X) * (end.Y - start.Y);
            if (m == 0)
                return -1;
            float percentAlong = ((end.X - start.X) * (start.Y - l2.start.Y) - (end.Y - start.Y) * (start.X - l2.start.X)) / m;
            return percentAlong;
        }

        public override Vector2 Distance(Vector2 v)
        {
            // A unit segment is built from v against the normal. l.intersectPoint(this) is the
            // fraction along this segment where the perpendicular through v lands, and
            // this.intersectPoint(l) is the signed distance, since l has length 1.
            Vector2 normal = v - this.normal();
            Line l = new StraightLine(v, normal);
            if (l.intersectPoint(this) >= 0 && l.intersectPoint(this) <= 1)
            {
                float dist = this.intersectPoint(l);
                Vector2 actualPoint = (normal - v) * dist;
                return actualPoint;
            }
            else
            {
                // to nearest corner
                Vector2 diff = this.start - v;
                // If the perpendicular foot is off the segment, the method returns the offset from
                // v to the nearer endpoint.
                Vector2 diff2 = this.end - v;
                if ((diff).Length() < diff2.Length())
                    return (diff);
                else
                    return (diff2);
            }



        }

        public override double AngleStart()
        {
            return Angle();
        }

        public override double AngleEnd()
        {
            return Angle();
        }

        /// <summary>
        /// Atan2 gives an angle in (-π, π]. Because the segment is straight, AngleStart and
        /// AngleEnd share this value.
        /// </summary>
        double Angle()
        {
            Vector2 d = end - start;
            double angle = Math.Atan2(d.Y, d.X);

            return angle;
        }


        public override bool DrawGrass(SpriteBatch sb, Texture2D t, Vector2 offset, float size, Polygon[] polys)
        {
            bool isGrass = false;
            Vector2 diff = end - start;
            float rotation = (float)Math.Atan2(diff.Y, diff.X);

            Vector2 s = start - offset;

            float tl = size;

            // Each tuft is a random length between size/2 and size, and the loop advances by half
            // the current tuft so that neighbours overlap.
            for (float j = 0; j <= length; j += tl / 2)
            {
                tl = Game1.rnd.Next((int)(size / 2), (int)size + 1);

                byte b = (byte)Game1.rnd.Next(200, 256);
                Color c = new Color(b, b, b);

                // A tuft that would run past the end is moved back so that it finishes exactly at
                // end.
                if (j > length - tl)
                {
                    diff.Normalize();
                    diff *= tl;
                    s = end - offset - diff;
                }

                bool ok = true;
                Vector2 pos = Vector2.Zero;
                // The test point is half a tuft along X, on the side the normal faces, and 4
                // pixels up, in world coordinates. A tuft is skipped if that point is inside any
                // polygon.
                if (normal().X >= 0)
                    pos = offset + s + new Vector2(tl / 2, -4);
                else
                    pos = offset + s + new Vector2(-tl / 2, -4);

                foreach (Polygon p in polys)
                {
                    if (p.Contains(pos))
                    {
                        ok = false;

                        break;
                    }
                }

                if (ok)
                {
                    isGrass = true;
                    // The horizontal flip is random, and the scale makes the tuft's height equal
                    // tl, with its bottom-left corner on the line.
                    if (Game1.rnd.Next(2) == 1)
                        sb.Draw(t, s, null, c, rotation, new Vector2(0, t.Height - 1), tl / t.Height, SpriteEffects.None, 1);
                    else
                        sb.Draw(t, s, null, c, rotation, new Vector2(0, t.Height - 1), tl / t.Height, SpriteEffects.FlipHorizontally, 1);
                }


                diff.Normalize();
                diff *= tl / 2;
                s += diff;
            }


            return isGrass;
        }

        public override float AngleWith(Line l)
        {
            if (l.GetType().Name == "Arc")
                return l.AngleWith(this);

            Vector2 diff = end - start;
            float rotation = (float)Math.Atan2(diff.Y, diff.X);

            Vector2 diff2 = l.end - l.start;
            float rotation2 = (float)Math.Atan2(diff2.Y, diff2.X);
            // The second angle is wrapped to within π of the first before averaging. For example,
            // 3.0 and -3.0 become 3.0 and 3.283, which average to about 3.14 instead of 0.
            rotation2 = rotation + MathHelper.WrapAngle(rotation2 - rotation);

            //average of the rotations

            return ((rotation + rotation2) / 2);

        }

        public override void Draw(Render3D r, Texture2D tex, Color c, bool scroll)
        {
            Vector2 pos = start;
            Vector2 direction = end - start;
            float sz = 1;
            direction.Normalize();

            // Stamps the texture every 1 pixel from start toward end.
            for (int i = 0; i < length; i += (int)sz)
            {
                r.AddTex(tex, 0.0f, pos, sz, c, 1.0f, 0, new Vector2(0.5f, 0.5f), scroll);

                pos += direction * sz;
            }
        }

        public override void Draw(Render3D r, Texture2D tex, Color c, bool scroll, int t, bool dotted)
        {
            Vector2 pos = start;
            Vector2 direction = end - start;
            int sz = t;
            direction.Normalize();

            if (dotted)
            {
                // In dotted mode there is a gap of one stamp between stamps. For example, t = 3
                // and length 20 give stamps at 0, 6, 12 and 18, compared with 7 stamps when not
                // dotted.
                for (int i = 0; i < length; i += 2 * sz)
                {
                    r.AddTex(tex, 0.0f, pos, sz, c, 1.0f, 0, new Vector2(0.5f, 0.5f), scroll);

                    pos += (direction * 2 * sz);
                }
                return;
            }

            for (int i = 0; i < length; i += sz)
            {
                r.AddTex(tex, 0.0f, pos, sz, c, 1.0f, 0, new Vector2(0.5f, 0.5f), scroll);

                pos += direction * sz;
            }
        }

    }
}
