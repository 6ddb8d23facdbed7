/*
 * Models one circular arc as a kind of Line: its endpoints, a centre, a radius and the inny flag
 * that picks which way the arc sweeps between start and end. Every geometric query comes down to a
 * few shared helpers. withinArc tests whether a point's angle around the centre falls inside the
 * sweep, percentAlong turns that angle into a fraction from start to end, and Distance snaps
 * points onto the arc. Intersections, splitting, bounds, ray-crossing counts and the grass and
 * outline drawing are all built on these, so the four fields must stay consistent with one
 * another.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Explodimals
{
    class Arc : Line
    {
        /// <summary>
        /// Distance from centre to the arc. The first constructor, and so copy and the split
        /// methods, recompute it from centre to end.
        /// </summary>
        public float radius;
        public Vector2 centre;
        /// <summary>
        /// Chooses the sweep: when true, the arc runs from startAngle down to endAngle in Atan2
        /// terms, and otherwise upward. withinArc, percentAlong, findLength, mid, the angle methods
        /// and DrawGrass all branch on it.
        /// </summary>
        public bool inny;
        /// <summary>
        /// Takes the centre as given and derives the radius from the end point only, so a start
        /// point off that circle is not corrected.
        /// </summary>
        public Arc(Vector2 v1, Vector2 v2, Vector2 c, bool counterclockwise)
        {
            start = v1;
            end = v2;
            centre = c;
            radius = (c - v2).Length();
            inny = counterclockwise;
            findLength();
        }
        /// <summary>
        /// Builds an arc of a given radius through two points. The centre is placed on the chord's
        /// perpendicular, on the side away from mid().
        /// </summary>
        public Arc(Vector2 v1, Vector2 v2, float r, bool counterclockwise)
        {
            start = v1;
            end = v2;
            radius = r;
            inny = counterclockwise;
            // findCentre puts the centre at the chord midpoint first, so the mid() call below is
            // measured from there.
            findCentre();
            float halfChord = (v2 - v1).Length() / 2;
            // Shifts the centre from the chord midpoint along (mid() - centre) / radius, opposite
            // the bulge, scaled by sqrt(r² − halfChord²). With a chord of 6 and r = 5 that is
            // sqrt(25 − 9) = 4. When r is shorter than half the chord, Math.Max keeps the root at
            // 0 and the centre stays at the midpoint.
            centre -= (mid() - centre) / radius * (float)Math.Sqrt(Math.Max(0, radius * radius - halfChord * halfChord));
            findLength();
        }
        /// <summary>
        /// Builds a half circle: the radius is half the chord and the centre is the chord midpoint.
        /// </summary>
        public Arc(Vector2 v1, Vector2 v2, bool counterclockwise)
        {
            start = v1;
            end = v2;
            Vector2 toCouldBeRadiusLength = v1 - v2;
            radius = toCouldBeRadiusLength.Length() / 2;
            inny = counterclockwise;
            findCentre();
            findLength();
        }
        public override Line copy()
        {
            // Rebuilds through the centre-taking constructor, the same start, end, centre and inny
            // order that ToString writes out.
            Line ret = new Arc(start, end, centre, inny);
            return ret;
        }
        public void findCentre()
        {
            Line cord = new StraightLine(start, end);
            centre = cord.mid();
        }
        /// <summary>
        /// Arc length is r times the swept angle. The tangent headings from AngleStart and AngleEnd
        /// differ by the same amount as the radius angles. One heading is lifted by 2π so the sweep
        /// is measured in the direction inny selects. For r = 10 and a quarter turn, 62.83 × 0.25 ≈
        /// 15.7. Equal headings give a length of 0.
        /// </summary>
        public override void findLength()
        {
            float circumference = radius * 2 * (float)Math.PI;
            float angleE = (float)AngleEnd();
            float angleS = (float)AngleStart();
            if (inny)
            {
                if (angleS < angleE) { angleS += (float)(Math.PI * 2); }
            }
            else
            {
                if (angleE < angleS) { angleE += (float)(Math.PI * 2); }
            }
            float angle = Math.Abs(angleS - angleE);
            length = circumference * (angle / ((float)Math.PI * 2));
        }
        public override Vector2 mid()
        {
            // The apex point: radius along the chord normal from the centre, on the opposite side
            // when inny.
            Line cord = new StraightLine(start, end);
            Vector2 halfway = cord.normal() * radius;
            if (inny)
            {
                halfway *= -1;
            }
            return centre + halfway;
        }
        public override Vector2 normal()
        {
            // mid() - centre is the chord normal times ±radius, with a minus sign exactly when
            // inny. The flip below undoes that sign, so both cases yield the normalized chord
            // normal.
            Vector2 ret = mid() - centre;
            ret.Normalize();
            if (inny)
            {
                ret *= -1;
            }
            return ret;
        }
        /// <summary>
        /// Tests l2 against the region bounded by the arc and its chord, working from the chord,
        /// the circle and the angular sweep. It is used like a ray test from l2.start.
        /// </summary>
        public bool HorizontalIntersect(Line l2)
        {
            // Branch for when l2.start is outside the circle or outside the sweep's angle, so it
            // is not in the sector.
            if (!inside(l2.start) || !withinArc(l2.start))
            {
                Line l1 = new StraightLine(start, end);
                // Crossing the chord counts as a hit.
                if (l2.intersects(l1))
                {
                    return true;
                }
                else if (inside(l2.start) && withinArc(l2.end))
                {
                    return true;
                }
            }
            else
            {
                // Here l2.start is in the sector. It is a hit if l2.end lies within the sweep's
                // angle, or if the spoke from l2.start to the centre crosses the chord while l2
                // itself does not.
                Line l1 = new StraightLine(start, end);
                Line halfSpoke = new StraightLine(l2.start, centre);
                if (withinArc(l2.end) || (l1.intersects(halfSpoke) && !l2.intersects(l1)))
                {
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Approximates the arc by straight segments: 1 chord at depth 0, 2 segments through mid()
        /// at depth 1, and 2^depth segments in general (depth 3 gives 8). It recurses on the two
        /// halves split at mid().
        /// </summary>
        public Line[] toLines(int depth)
        {
            if (depth < 1)
            {
                Line[] clo = new Line[1];
                clo[0] = new StraightLine(start, end);
                return clo;
            }
            else
            {
                Vector2 halfway = mid();
                if (depth == 1)
                {
                    Line[] ret = new Line[2];
                    ret[0] = new StraightLine(start, halfway);
                    ret[1] = new StraightLine(halfway, end);
                    return ret;
                }
                else
                {
                    // StopAt and StartAt snap the split point onto the arc before building each
                    // half, so both halves share the centre and direction.
                    Line one = (Arc)StopAt(halfway);
                    Line two = (Arc)StartAt(halfway);
                    Line[] retOne = ((Arc)one).toLines(depth - 1);
                    Line[] retTwo = ((Arc)two).toLines(depth - 1);
                    Line[] ret = new Line[retOne.Length + retTwo.Length];
                    for (int i = 0; i < retOne.Length; ++i)
                    {
                        ret[i] = retOne[i];
                    }
                    for (int j = 0; j < retTwo.Length; ++j)
                    {
                        ret[j + retOne.Length] = retTwo[j];
                    }
                    return ret;
                }
            }
        }
        /// <summary>
        /// Counts how many times a horizontal ray from l2.start crosses the circle within the
        /// sweep, giving 0, 1 or 2.
        /// </summary>
        public override int passThrough(StraightLine l2)
        {
            int found = 0;
            // Nudges the ray by 0.01 when it is level with an endpoint, so a vertex shared with a
            // neighbouring line is not counted on both.
            if (l2.start.Y == start.Y || l2.start.Y == end.Y)
            {
                l2.start.Y += 0.01f;
                l2.end.Y += 0.01f;
            }
            if (l2.start.X < centre.X + radius)
            {
                float thingYoullSqrt = l2.start.Y - centre.Y;
                if (thingYoullSqrt < radius)
                {
                    // hat is the half-width of the circle at the ray's height. With centre (0,0),
                    // r = 5 and ray y = 3, hat = 4, giving the points (-4,3) and (4,3).
                    float hat = (float)Math.Sqrt(radius * radius - thingYoullSqrt * thingYoullSqrt);
                    Vector2 one = centre + new Vector2(-hat, thingYoullSqrt);
                    Vector2 two = centre + new Vector2(hat, thingYoullSqrt);
                    // The left point counts anywhere to the right of the ray start. The right
                    // point must also lie no further than l2.end.X.
                    if (one.X > l2.start.X && withinArc(one))
                    {
                        found++;
                    }
                    if (two.X <= l2.end.X && two.X >= l2.start.X && withinArc(two))
                    {
                        found++;
                    }
                }
            }
            return found;
        }
        /// <summary>
        /// Counts the points where l2 crosses the arc, treating l2 as a segment. The unbounded line
        /// meets the circle at two points, and each is kept only if it is in the sweep and the
        /// segment end beyond it lies outside the circle.
        /// </summary>
        public int intersectsOnce(Line l2)
        {
            // The code treats centre + touchPoint as the foot of the perpendicular from the centre
            // to l2, at distance |touchPoint|.
            Vector2 touchPoint = l2.Distance(centre);
            if (touchPoint.Length() <= radius)
            {
                float atoc = touchPoint.Length();
                // Half the chord cut from the circle: with r = 5 and a distance of 3 it is 4, so a
                // and b lie 4 either side of the foot.
                float intersectRadius = (float)Math.Sqrt(radius * radius - atoc * atoc);
                Vector2 mid = centre + touchPoint;
                Vector2 a = l2.end - l2.start;
                a.Normalize();
                a *= intersectRadius;
                Vector2 b = -a;
                a = a + mid;
                b = b + mid;
                int ret = 0;
                if (withinArc(a))
                {
                    Vector2 toA = centre - l2.end;//if this line passes through each arc, yet both intersection points are not within their arcs, then the answer is DNE, else there is one.
                    if (toA.Length() > radius)
                    {
                        ret++;
                    }
                }
                if (withinArc(b))
                {
                    Vector2 toA = centre - l2.start;
                    if (toA.Length() > radius)
                    {
                        ret++;
                    }
                }
                return ret;
            }
            return 0;
        }
        /// <summary>
        /// Returns true when l2 crosses this arc. Another Arc uses circle-circle intersection; any
        /// other line uses the same chord test as intersectsOnce. The type is matched by its exact
        /// runtime name.
        /// </summary>
        public override bool intersects(Line l2)
        {
            // Only the Arc branch returns true only after checking that an intersection point lies
            // within both sweeps.
            if (l2.GetType().Name == "Arc")
            {
                Vector2 distConnect = ((Arc)l2).centre - centre;//If they are too far apart, return false;
                if (distConnect.Length() > radius + ((Arc)l2).radius)
                {
                    return false;
                }
                // Rejects the case where the other circle lies wholly inside this one.
                Vector2 distConnectRev = ((Arc)l2).centre - centre;//If one is within the other, return false.
                if (distConnectRev.Length() + ((Arc)l2).radius < radius)
                {
                    return false;
                }
                Vector2 baseConnect = centre - ((Arc)l2).centre;
                // Concentric circles have no well-defined intersection, so they fall through to
                // false.
                if (baseConnect.Length() > 0)
                {
                    Vector2[] ret = new Vector2[2];
                    // a is the distance from this centre to the line through both intersection
                    // points: (r1² − r2² + d²) / 2d. h is half the common chord, and p2 is the
                    // foot on the centre line. The two points sit ±h perpendicular to it.
                    float a = (radius * radius - ((Arc)l2).radius * ((Arc)l2).radius + baseConnect.Length() * baseConnect.Length()) / (2 * baseConnect.Length());
                    float h = (float)Math.Sqrt(radius * radius - a * a);
                    Vector2 p2 = centre + a * (((Arc)l2).centre - centre) / baseConnect.Length();
                    ret[0].X = p2.X + h * (((Arc)l2).centre.Y - centre.Y) / baseConnect.Length();
                    ret[0].Y = p2.Y - h * (((Arc)l2).centre.X - centre.X) / baseConnect.Length();
                    ret[1].X = p2.X - h * (((Arc)l2).centre.Y - centre.Y) / baseConnect.Length();
                    ret[1].Y = p2.Y + h * (((Arc)l2).centre.X - centre.X) / baseConnect.Length();
                    if ((((Arc)l2).withinArc(ret[0]) && withinArc(ret[0])) || (((Arc)l2).withinArc(ret[1]) && withinArc(ret[1])))
                    {
                        return true;
                    }
                }
            }
            else
            {
                Vector2 touchPoint = l2.Distance(centre);
                if (touchPoint.Length() <= radius)
                {
                    float atoc = touchPoint.Length();
                    float intersectRadius = (float)Math.Sqrt(radius * radius - atoc * atoc);
                    Vector2 mid = centre + touchPoint;
                    Vector2 a = l2.end - l2.start;
                    a.Normalize();
                    a *= intersectRadius;
                    Vector2 b = -a;
                    a = a + mid;
                    b = b + mid;
                    bool ret = false;
                    if (withinArc(a))
                    {
                        Vector2 toAConnect = centre - l2.end;//if this line passes through each arc, yet both intersection points are not within their arcs, then the answer is DNE, else there is one. 
                        if (toAConnect.Length() > radius)
                        {
                            ret = true;
                        }
                    }
                    if (withinArc(b))
                    {
                        Vector2 toAConnect = centre - l2.start;
                        if (toAConnect.Length() > radius)
                        {
                          ret = true;
                        }
                    }
                    return ret;
                }
            }
            return false;
        }
        public bool inside(Vector2 v)
        {
            // Includes points exactly on the circle.
            Vector2 sub = v - centre;
            if (sub.Length() <= radius)
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// Tests only the angle of v around the centre, not its distance, so any point on the ray
        /// from the centre through the arc passes. Atan2 angles lie in (−π, π]. When the sweep
        /// straddles ±π, the test becomes an "or" of the two outer ranges.
        /// </summary>
        public bool withinArc(Vector2 v)
        {
            Vector2 a = start - centre;
            Vector2 b = end - centre;
            Vector2 m = v - centre;
            double startAngle = Math.Atan2(a.Y, a.X);
            double endAngle = Math.Atan2(b.Y, b.X);
            double middle = Math.Atan2(m.Y, m.X);
            if (inny)
            {
                // The inny sweep runs downward from startAngle. When startAngle is below endAngle,
                // the range wraps through ±π.
                if (startAngle > endAngle)
                {
                    if (middle <= startAngle && middle >= endAngle)
                    {
                        return true;
                    }
                }
                else
                {
                    if (middle <= startAngle || middle >= endAngle)
                    {
                        return true;
                    }
                }
            }
            else
            {
                // The non-inny sweep runs upward. For example, with start 3 and end −3 the range
                // wraps, so middle ≥ 3 or middle ≤ −3 passes.
                if (endAngle > startAngle)
                {
                    if (middle <= endAngle && middle >= startAngle)
                    {
                        return true;
                    }
                }
                else
                {
                    if (middle <= endAngle || middle >= startAngle)
                    {
                        return true;
                    }
                }
            }

            return false;
        }
        /// <summary>
        /// The bounding-box edges use the circle's extreme point on that side if the sweep reaches
        /// it, and otherwise the nearer endpoint. Top takes the smaller Y and Bottom the larger.
        /// </summary>
        public float Left()
        {
            Vector2 a = centre - new Vector2(radius, 0);
            if (withinArc(a))
            {
                return a.X;
            }
            return Math.Min(start.X, end.X);
        }
        public float Right()
        {
            Vector2 a = centre + new Vector2(radius, 0);
            if (withinArc(a))
            {
                return a.X;
            }
            return Math.Max(start.X, end.X);
        }
        public float Top()
        {
            Vector2 a = centre - new Vector2(0, radius);
            if (withinArc(a))
            {
                return a.Y;
            }
            return Math.Min(start.Y, end.Y);
        }
        public float Bottom()
        {
            Vector2 a = centre + new Vector2(0, radius);
            if (withinArc(a))
            {
                return a.Y;
            }
            return Math.Max(start.Y, end.Y);
        }
        /// <summary>
        /// Returns 0 at start, 1 at end and the angular fraction in between, or −1 if v's angle is
        /// outside the sweep. Angles are lifted by 2π so the sweep and the point lie in one
        /// increasing range. For example, a non-inny arc from 0 to π/2 gives 0.5 at π/4.
        /// </summary>
        private float percentAlong(Vector2 v)
        {
            Vector2 a = start - centre;
            Vector2 b = end - centre;
            Vector2 m = v - centre;
            double startAngle = Math.Atan2(a.Y, a.X);
            double endAngle = Math.Atan2(b.Y, b.X);
            double middle = Math.Atan2(m.Y, m.X);
            if (inny)
            {
                if (startAngle < endAngle)
                {
                    startAngle += Math.PI * 2;
                }
                if (middle < endAngle)
                {
                    middle += Math.PI * 2;
                }
                if (middle <= startAngle && middle >= endAngle)
                {
                    // Measured downward from startAngle, so it equals (startAngle − middle) /
                    // (startAngle − endAngle).
                    return 1 - (float)((middle - endAngle) / (startAngle - endAngle));
                }
                
            }
            else
            {
                if (endAngle < startAngle)
                {
                    endAngle += Math.PI * 2;
                }
                if (middle < startAngle)
                {
                    middle += Math.PI * 2;
                }
                if (middle <= endAngle && middle >= startAngle)
                {
                    return (float)((middle - startAngle) / (endAngle - startAngle));
                }
            }
            return -1;
        }
        /// <summary>
        /// Returns the 0, 1 or 2 points where the circle (cent, rad) meets this arc, ordered from
        /// start towards end by percentAlong.
        /// </summary>
        public override Vector2[] intersectCircle(Vector2 cent, float rad)
        {
            Vector2 distance = centre - cent;
            // No points when the circles are too far apart or one lies inside the other.
            if (distance.Length() > radius + rad || distance.Length() < Math.Abs(radius - rad))
            {
                return new Vector2[0];
            }
            // The same circle-circle construction as intersects: a is the distance from this
            // centre to the common chord and hat is half its length. A tangent circle gives hat =
            // 0, so both points are the same.
            float a = (radius * radius - rad * rad + distance.LengthSquared()) / (2 * distance.Length());
            float hat = (float)Math.Sqrt(radius * radius - a * a);
            float yehx = centre.X + a * (cent.X - centre.X) / distance.Length();
            float yehy = centre.Y + a * (cent.Y - centre.Y) / distance.Length();
            float yeh3x = yehx + hat * (cent.Y - centre.Y) / distance.Length();
            float yeh3y = yehy - hat * (cent.X - centre.X) / distance.Length();
            Vector2 res1 = new Vector2(yeh3x, yeh3y);
            yeh3x = yehx - hat * (cent.Y - centre.Y) / distance.Length();
            yeh3y = yehy + hat * (cent.X - centre.X) / distance.Length();
            Vector2 res2 = new Vector2(yeh3x, yeh3y);

            if (!withinArc(res1))
            {
                if (!withinArc(res2))
                {
                    return new Vector2[0];
                }
                else
                {
                    Vector2[] toReturn = new Vector2[1];
                    toReturn[0] = res2;
                    return toReturn;
                }
            }
            else if (!withinArc(res2))
            {
                Vector2[] toReturn = new Vector2[1];
                toReturn[0] = res1;
                return toReturn;
            }
            float percentRes1 = percentAlong(res1);
            float percentRes2 = percentAlong(res2);
            // A second filter through percentAlong: a point it rejects with −1 is dropped as well.
            if (percentRes1 == -1)
            {
                if (percentRes2 == -1)
                {
                    return new Vector2[0];
                }
                else
                {
                    Vector2[] toReturn = new Vector2[1];
                    toReturn[0] = res2;
                    return toReturn;
                }
            }
            else if (percentRes2 == -1)
            {
                Vector2[] toReturn = new Vector2[1];
                toReturn[0] = res1;
                return toReturn;
            }
            // Equal fractions put res2 first.
            if (percentRes1 < percentRes2)
            {
                Vector2[] toReturn = new Vector2[2];
                toReturn[0] = res1;
                toReturn[1] = res2;
                return toReturn;
            }
            else
            {
                Vector2[] toReturn = new Vector2[2];
                toReturn[1] = res1;
                toReturn[0] = res2;
                return toReturn;
            }
        }

        /// <summary>
        /// Distance gives the offset from v to the nearest arc point, so adding it snaps v onto the
        /// arc. A v outside the sweep snaps to the nearer endpoint.
        /// </summary>
        public override Line StopAt(Vector2 v)
        {
            if (Distance(v).Length() != 0)
            {
                v += Distance(v);
            }
            return new Arc(start, v, centre, inny);
        }
        public override Line StartAt(Vector2 v)
        {
            if (Distance(v).Length() != 0)
            {
                v += Distance(v);
            }
            return new Arc(v, end, centre, inny);
        }
        /// <summary>
        /// Both cut points are snapped separately and keep the original centre and direction.
        /// </summary>
        public override Line StartStopAt(Vector2 st, Vector2 stop)
        {
            Vector2 dis = Distance(st);
            if (dis.Length() != 0)
            {
                st += Distance(st);
            }
            if (Distance(stop).Length() != 0)
            {
                stop += Distance(stop);
            }
            return new Arc(st, stop, centre, inny);
        }
        /// <summary>
        /// Returns the circle point at the given x, preferring the one with the larger Y if it is
        /// in the sweep. The other point is returned without a sweep check. An x further than
        /// radius from the centre gives a NaN Y.
        /// </summary>
        public Vector2 GetThePointWhereAVerticalLineIntersectsThisArc(float xCoordinateOfTheVerticalLine)
        {
            float disFromCentreX = xCoordinateOfTheVerticalLine - centre.X;
            float hat = (float)(Math.Sqrt(radius * radius - disFromCentreX * disFromCentreX));
            Vector2 possi1 = new Vector2(xCoordinateOfTheVerticalLine, centre.Y + hat);
            Vector2 possi2 = new Vector2(xCoordinateOfTheVerticalLine, centre.Y - hat);
            if (withinArc(possi1))
            {
                return possi1;
            }
            return possi2;
        }
        /// <summary>
        /// The same for a horizontal line: it prefers the point to the right of the centre, and a y
        /// beyond the radius gives a NaN X.
        /// </summary>
        public Vector2 GetThePointWhereAHorizontalLineIntersectsThisArc(float yCoordinateOfTheHorizontalLine)
        {
            float disFromCentreY = yCoordinateOfTheHorizontalLine - centre.Y;
            float hat = (float)(Math.Sqrt(radius * radius - disFromCentreY * disFromCentreY));
            Vector2 possi1 = new Vector2(centre.X + hat, yCoordinateOfTheHorizontalLine);
            Vector2 possi2 = new Vector2(centre.X - hat, yCoordinateOfTheHorizontalLine);
            if (withinArc(possi1))
            {
                return possi1;
            }
            return possi2;
        }

        /// <summary>
        /// Returns where l2 meets this arc as a fraction along it (see percentAlong), or −1 when
        /// there is none.
        /// </summary>
        public override float intersectPoint(Line l2)
        {
            float percent = -1;
            if (l2.GetType().Name == "Arc")
            {
                
                Vector2 distConnect = ((Arc)l2).centre - centre;
                if (distConnect.Length() > radius + ((Arc)l2).radius)
                {
                    return -1;//-1 for false, [0,1] for percent along
                }
                Vector2 baseConnect = centre - ((Arc)l2).centre;
                if (baseConnect.Length() > 0)
                {
                    Vector2[] ret = new Vector2[2];
                    float a = (radius * radius - ((Arc)l2).radius * ((Arc)l2).radius + baseConnect.Length() * baseConnect.Length()) / (2 * baseConnect.Length());
                    float h = (float)Math.Sqrt(radius * radius - a * a);
                    Vector2 p2 = centre + a * (((Arc)l2).centre - centre) / baseConnect.Length();
                    ret[0].X = p2.X + h * (((Arc)l2).centre.Y - centre.Y) / baseConnect.Length();
                    ret[0].Y = p2.Y - h * (((Arc)l2).centre.X - centre.X) / baseConnect.Length();
                    ret[1].X = p2.X - h * (((Arc)l2).centre.Y - centre.Y) / baseConnect.Length();
                    ret[1].Y = p2.Y + h * (((Arc)l2).centre.X - centre.X) / baseConnect.Length();
                    // The first circle-circle point is checked against l2's sweep, while
                    // percentAlong checks this arc's sweep. The second point is tried only if the
                    // first gave −1.
                    if ((((Arc)l2).withinArc(ret[0])))
                    {
                        percent = percentAlong(ret[0]);
                    }
                    if (percent == -1 && (((Arc)l2).withinArc(ret[1])))
                    {
                        percent = percentAlong(ret[1]);
                    }
                }
            }
            else
            {
                // For straight lines, the same horizontal-ray crossing as passThrough but with
                // strict bounds. When both points qualify, the right-hand one overwrites the left.
                if (l2.start.X < centre.X + radius)
                {
                    float thingYoullSqrt = l2.start.Y - centre.Y;
                    if (thingYoullSqrt < radius)
                    {
                        float hat = (float)Math.Sqrt(radius * radius - thingYoullSqrt * thingYoullSqrt);
                        Vector2 one = centre + new Vector2(-hat, thingYoullSqrt);
                        Vector2 two = centre + new Vector2(hat, thingYoullSqrt);
                        if (one.X > l2.start.X && withinArc(one))
                        {
                            percent = percentAlong(one);
                        }
                        if (two.X < l2.end.X && two.X > l2.start.X && withinArc(two))
                        {
                            percent = percentAlong(two);
                        }
                    }
                }
            }
            return percent;
        }
        public override string ToString()
        {
            // Fields are comma-separated in constructor order: start, end, centre, then inny as
            // the bool text True or False.
            string toReturn = Level.Vector2ToString(start)+",";
            toReturn += Level.Vector2ToString(end) + ",";
            toReturn += Level.Vector2ToString(centre) + ",";
            toReturn += inny;
            return toReturn;
        }
        /// <summary>
        /// Returns the vector from v to the nearest arc point. Outside the sweep it points to the
        /// closer endpoint. Inside, it runs along the radius by (radius − |v − centre|); for
        /// example, centre (0,0), r = 5 and v = (3,0) give (2,0).
        /// </summary>
        public override Vector2 Distance(Vector2 v)
        {
            if (!withinArc(v))
            {
                Vector2 toStart = start - v;
                Vector2 toEnd = end - v;
                if (toStart.Length() < toEnd.Length())
                {
                    return toStart;
                }
                else
                {
                    return toEnd;
                }
            }
            Vector2 disFromCent = v - centre;
            float distance = radius - disFromCent.Length();
            disFromCent.Normalize();
            return disFromCent * distance;
        }
        /// <summary>
        /// Scatters grass sprites along the arc, stepping by half of each blade's random height
        /// until the walked distance reaches length. Inny arcs draw only on their lower half, with
        /// random grey tints; others draw only on their upper half, in white. It returns true if
        /// any sprite was drawn.
        /// </summary>
        public override bool DrawGrass(SpriteBatch sb, Texture2D t, Vector2 offset, float size, Polygon[] polys)
        {
            bool ret = false;
            Vector2 loc = start - offset;
            Vector2 origin = centre - offset;
            float remaining = size;
            if (inny)
            {
                for (float i = 0; i < length; i += remaining / 2)
                {
                    // Next's upper bound is exclusive: heights range from size/2 to size, and
                    // shades from 200 to 255.
                    remaining = Game1.rnd.Next((int)(size / 2), (int)size + 1);
                    byte shade = (byte)Game1.rnd.Next(200, 256);
                    Color c = new Color(shade, shade, shade);
                    // Re-projects loc onto the circle each step, because the straight tangent
                    // steps below drift off it.
                    Vector2 rel = loc - origin;
                    rel.Normalize();
                    rel *= radius;
                    loc = origin + rel;
                    float orientation = (float)Math.Atan2(-rel.X, rel.Y);

                    if (rel.Y >= 0)//if its on the bottom of this slice of circle
                    {
                        bool canDraw = true;
                        // polys are tested in unshifted coordinates, so offset is added back. The
                        // probe sits half a blade to one side and 4 units up, and a blade is
                        // skipped if the probe falls inside any polygon.
                        Vector2 right = offset + loc;
                        if ((right - centre).X < 0)
                        {
                            right += new Vector2(size / 2, -4);
                        }
                        else
                        {
                            right += new Vector2(-size / 2, -4);
                        }
                        foreach (Polygon p in polys)
                        {
                            if (p.Contains(right))
                            {
                                canDraw = false;
                                break;
                            }
                        }
                        if (canDraw)
                        {
                            ret = true;
                            int mirrored = Game1.rnd.Next(2);//50% chance Mirrored.
                            if (mirrored == 1)
                            {
                                // The origin is the texture's bottom-left and the scale is
                                // remaining / t.Height, so the blade stands remaining units tall
                                // from loc.
                                sb.Draw(t, loc, null, c, orientation, new Vector2(0, t.Height), (float)(remaining / t.Height), SpriteEffects.None, 1);
                            }
                            else
                            {
                                sb.Draw(t, loc, null, c, orientation, new Vector2(0, t.Height), (float)(remaining / t.Height), SpriteEffects.FlipHorizontally, 1);
                            }
                        }
                    }

                    Vector2 normal = loc - origin;
                    // Steps along the tangent by half a blade height. The perpendicular's side
                    // differs between the two branches so each walk runs from start towards end.
                    Vector2 shift = new Vector2(normal.Y, -normal.X);
                    shift.Normalize();
                    shift *= remaining / 2;
                    loc += shift;
                }
            }
            else
            {
                for (float i = 0; i < length; i += remaining / 2)
                {
                    remaining = Game1.rnd.Next((int)(size / 2), (int)size + 1);
                    byte shade = (byte)Game1.rnd.Next(200, 256);
                    Color c = new Color(shade, shade, shade);
                    Vector2 rel = loc - origin;
                    rel.Normalize();
                    // Non-inny arcs seat blades one unit inside the radius.
                    rel *= radius - 1;
                    loc = origin + rel;
                    if (rel.Y <= 0)//if its on the top of this slice of circle
                    {
                        // Near the end of the walk, the last blade is anchored at end by its
                        // bottom-right corner so it does not overshoot the arc.
                        if (i > length - remaining)
                        {
                            float orientation = (float)Math.Atan2(rel.X, -rel.Y);
                            ret = true;
                            sb.Draw(t, end - offset, null, Color.White, orientation, new Vector2(t.Width, t.Height), (float)(remaining / t.Height), SpriteEffects.None, 1);
                        }
                        else
                        {
                            float orientation = (float)Math.Atan2(rel.X, -rel.Y);
                            bool canDraw = true;
                            Vector2 right = offset + loc;
                            if ((right - centre).X > 0)
                            {
                                right += new Vector2(size / 2, -4);
                            }
                            else
                            {
                                right += new Vector2(-size / 2, -4);
                            }
                            foreach (Polygon p in polys)
                            {
                                if (p.Contains(right))
                                {
                                    canDraw = false;
                                    break;
                                }
                            }
                            if (canDraw)
                            {
                                ret = true;
                                int mirrored = Game1.rnd.Next(2);//50% chance Mirrored.
                                if (mirrored == 1)
                                {
                                    sb.Draw(t, loc, null, Color.White, orientation, new Vector2(0, t.Height), (float)(remaining / t.Height), SpriteEffects.None, 1);
                                }
                                else
                                {
                                    sb.Draw(t, loc, null, Color.White, orientation, new Vector2(0, t.Height), (float)(remaining / t.Height), SpriteEffects.FlipHorizontally, 1);
                                }
                            }
                        }
                    }

                    Vector2 normal = loc - origin;
                    Vector2 shift = new Vector2(-normal.Y, normal.X);
                    shift.Normalize();
                    shift *= remaining / 2;
                    loc += shift;
                }
            }
            return ret;
        }
        /// <summary>
        /// The heading of the radius vector turned a quarter turn, which is a tangent direction.
        /// The side of the turn depends on inny: Atan2(−x, y) for inny and Atan2(x, −y) otherwise.
        /// </summary>
        public override double AngleStart()
        {
            Vector2 rel = start - centre;
            double angle;
            if (inny)
            {
                angle = Math.Atan2(-rel.X, rel.Y);
            }
            else
            {
                angle = Math.Atan2(rel.X, -rel.Y);
            }
            return angle;
        }
        public override double AngleEnd()
        {
            Vector2 rel = end - centre;
            double angle;
            if (inny)
            {
                angle = Math.Atan2(-rel.X, rel.Y);
            }
            else
            {
                angle = Math.Atan2(rel.X, -rel.Y);
            }
            return angle;
        }
        /// <summary>
        /// Returns the average heading of this arc's tangent and l's direction at their shared
        /// point. It is NaN unless l ends at start or starts at end. l's heading is its own arc
        /// tangent, or atan2(dy, dx) for a straight line.
        /// </summary>
        public override float AngleWith(Line l)
        {
            Vector2 rel;
            bool useStart;
            if (l.end == start)
            {
                useStart = true;
                rel = start - centre;
            }
            else if (l.start == end)
            {
                useStart = false;
                rel = end - centre;
            }
            else
            {
                return float.NaN;//if the lines are not adjacent, returns NaN.
            }
            float angle;
            if (inny)
            {
                angle = (float)Math.Atan2(-rel.X, rel.Y);
            }
            else
            {
                angle = (float)Math.Atan2(rel.X, -rel.Y);
            }
            float tayngle;
            if (l.GetType().Name == "Arc")
            {
                Vector2 tayngent;
                if (useStart)
                {
                    tayngent = start - ((Arc)l).centre;
                }
                else
                {
                    tayngent = end - ((Arc)l).centre;
                }
                if (((Arc)l).inny)
                {
                    tayngle = (float)Math.Atan2(-tayngent.X, tayngent.Y);
                }
                else
                {
                    tayngle = (float)Math.Atan2(tayngent.X, -tayngent.Y);
                }
            }
            else
            {
                Vector2 dif = l.end - l.start;
                tayngle = (float)Math.Atan2(dif.Y, dif.X);
            }
            // Puts tayngle within π of angle so the average does not flip. For example, angle 3.0
            // and tayngle −3.0 wrap to about 3.283, averaging about 3.14 instead of 0.
            tayngle = angle + MathHelper.WrapAngle(tayngle - angle);

            return (angle + tayngle) / 2;
        }
        /// <summary>
        /// Outlines the arc by walking two points in opposite directions from the bottom of the
        /// circle, step by step, and stamping the texture wherever a point is within the sweep. The
        /// local start shadows the field.
        /// </summary>
        public override void Draw(Render3D r3d, Texture2D tex, Color c, bool scroll)
        {
            Vector2 start = this.centre;
            start.Y += radius;
            Vector2 start2 = start;
            float thickness = 1;
            // Each walker covers about 1.1 half-circumferences, so the two walks together go round
            // the whole circle with some overlap.
            for (int i = 0; i <= Math.PI * radius * 1.1f; i += (int)thickness)
            {
                if (withinArc(start))
                {
                    r3d.AddTex(tex, 0, start, thickness, c, 1, 0, Vector2.Zero, scroll);
                }
                if (withinArc(start2))
                {
                    r3d.AddTex(tex, 0, start2, thickness, c, 1, 0, Vector2.Zero, scroll);
                }

                Vector2 towardsCentre = start - centre;
                Vector2 perpenRight = new Vector2(towardsCentre.Y, -towardsCentre.X);
                perpenRight.Normalize();
                perpenRight *= thickness;
                start += perpenRight;
                towardsCentre = start2 - centre;
                perpenRight = new Vector2(towardsCentre.Y, -towardsCentre.X);
                perpenRight.Normalize();
                perpenRight *= thickness;
                start2 -= perpenRight;
            }
        }
        /// <summary>
        /// The same outline walk, with both the step size and the stamp size set by t.
        /// </summary>
        public override void Draw(Render3D r3d, Texture2D tex, Color c, bool scroll, int t, bool dotted)
        {
            Vector2 start = this.centre;
            start.Y += radius;
            Vector2 start2 = start;
            float thickness = t;
            for (int i = 0; i <= Math.PI * radius * 1.1f; i += (int)thickness)
            {
                if (withinArc(start))
                {
                    r3d.AddTex(tex, 0, start, thickness, c, 1, 0, Vector2.Zero, scroll);
                }
                if (withinArc(start2))
                {
                    r3d.AddTex(tex, 0, start2, thickness, c, 1, 0, Vector2.Zero, scroll);
                }

                Vector2 towardsCentre = start - centre;
                Vector2 perpenRight = new Vector2(towardsCentre.Y, -towardsCentre.X);
                perpenRight.Normalize();
                perpenRight *= thickness;
                start += perpenRight;
                towardsCentre = start2 - centre;
                perpenRight = new Vector2(towardsCentre.Y, -towardsCentre.X);
                perpenRight.Normalize();
                perpenRight *= thickness;
                start2 -= perpenRight;
            }
        }
    }
}
