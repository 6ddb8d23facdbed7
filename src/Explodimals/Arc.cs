using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Coord = Microsoft.Xna.Framework.Vector2;
using Microsoft.Xna.Framework.Graphics;

namespace Explodimals
{
    class Arc : Line
    {
        public float radius;
        public Coord centre;
        public bool inny;
        public Arc(Coord v1, Coord v2, Coord c, bool counterclockwise)
        {
            start = v1;
            end = v2;
            centre = c;
            radius = (c - v2).Length();
            inny = counterclockwise;
            findLength();
        }
        public Arc(Coord v1, Coord v2, float r, bool counterclockwise)
        {
            start = v1;
            end = v2;
            radius = r;
            inny = counterclockwise;
            findCentre();
            float halfChord = (v2 - v1).Length() / 2;
            centre -= (mid() - centre) / radius * (float)Math.Sqrt(Math.Max(0, radius * radius - halfChord * halfChord));
            findLength();
        }
        public Arc(Coord v1, Coord v2, bool counterclockwise)
        {
            start = v1;
            end = v2;
            Coord toCouldBeRadiusLength = v1 - v2;
            radius = toCouldBeRadiusLength.Length() / 2;
            inny = counterclockwise;
            findCentre();
            findLength();
        }
        public override Line copy()
        {
            Line ret = new Arc(start, end, centre, inny);
            return ret;
        }
        public void findCentre()
        {
            Line cord = new StraightLine(start, end);
            centre = cord.mid();
        }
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
        public override Coord mid()
        {
            Line cord = new StraightLine(start, end);
            Coord halfway = cord.normal() * radius;
            if (inny)
            {
                halfway *= -1;
            }
            return centre + halfway;
        }
        public override Coord normal()
        {
            Coord ret = mid() - centre;
            ret.Normalize();
            if (inny)
            {
                ret *= -1;
            }
            return ret;
        }
        public bool HorizontalIntersect(Line l2)
        {
            if (!inside(l2.start) || !withinArc(l2.start))
            {
                Line l1 = new StraightLine(start, end);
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
                Line l1 = new StraightLine(start, end);
                Line halfSpoke = new StraightLine(l2.start, centre);
                if (withinArc(l2.end) || (l1.intersects(halfSpoke) && !l2.intersects(l1)))
                {
                    return true;
                }
            }
            return false;
        }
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
                Coord halfway = mid();
                if (depth == 1)
                {
                    Line[] ret = new Line[2];
                    ret[0] = new StraightLine(start, halfway);
                    ret[1] = new StraightLine(halfway, end);
                    return ret;
                }
                else
                {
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
        public override int passThrough(StraightLine l2)
        {
            int found = 0;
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
                    float hat = (float)Math.Sqrt(radius * radius - thingYoullSqrt * thingYoullSqrt);
                    Coord one = centre + new Coord(-hat, thingYoullSqrt);
                    Coord two = centre + new Coord(hat, thingYoullSqrt);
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
        public int intersectsOnce(Line l2)
        {
            Coord touchPoint = l2.Distance(centre);
            if (touchPoint.Length() <= radius)
            {
                float atoc = touchPoint.Length();
                float intersectRadius = (float)Math.Sqrt(radius * radius - atoc * atoc);
                Coord mid = centre + touchPoint;
                Coord a = l2.end - l2.start;
                a.Normalize();
                a *= intersectRadius;
                Coord b = -a;
                a = a + mid;
                b = b + mid;
                int ret = 0;
                if (withinArc(a))
                {
                    Coord toA = centre - l2.end;//if this line passes through each arc, yet both intersection points are not within their arcs, then the answer is DNE, else there is one.
                    if (toA.Length() > radius)
                    {
                        ret++;
                    }
                }
                if (withinArc(b))
                {
                    Coord toA = centre - l2.start;
                    if (toA.Length() > radius)
                    {
                        ret++;
                    }
                }
                return ret;
            }
            return 0;
        }
        public override bool intersects(Line l2)
        {
            if (l2.GetType().Name == "Arc")
            {
                Coord distConnect = ((Arc)l2).centre - centre;//If they are too far apart, return false;
                if (distConnect.Length() > radius + ((Arc)l2).radius)
                {
                    return false;
                }
                Coord distConnectRev = ((Arc)l2).centre - centre;//If one is within the other, return false.
                if (distConnectRev.Length() + ((Arc)l2).radius < radius)
                {
                    return false;
                }
                Coord baseConnect = centre - ((Arc)l2).centre;
                if (baseConnect.Length() > 0)
                {
                    Coord[] ret = new Coord[2];
                    float a = (radius * radius - ((Arc)l2).radius * ((Arc)l2).radius + baseConnect.Length() * baseConnect.Length()) / (2 * baseConnect.Length());
                    float h = (float)Math.Sqrt(radius * radius - a * a);
                    Coord p2 = centre + a * (((Arc)l2).centre - centre) / baseConnect.Length();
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
                Coord touchPoint = l2.Distance(centre);
                if (touchPoint.Length() <= radius)
                {
                    float atoc = touchPoint.Length();
                    float intersectRadius = (float)Math.Sqrt(radius * radius - atoc * atoc);
                    Coord mid = centre + touchPoint;
                    Coord a = l2.end - l2.start;
                    a.Normalize();
                    a *= intersectRadius;
                    Coord b = -a;
                    a = a + mid;
                    b = b + mid;
                    bool ret = false;
                    if (withinArc(a))
                    {
                        Coord toAConnect = centre - l2.end;//if this line passes through each arc, yet both intersection points are not within their arcs, then the answer is DNE, else there is one. 
                        if (toAConnect.Length() > radius)
                        {
                            ret = true;
                        }
                    }
                    if (withinArc(b))
                    {
                        Coord toAConnect = centre - l2.start;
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
        public bool inside(Coord v)
        {
            Coord sub = v - centre;
            if (sub.Length() <= radius)
            {
                return true;
            }
            return false;
        }
        public bool withinArc(Coord v)
        {
            Coord a = start - centre;
            Coord b = end - centre;
            Coord m = v - centre;
            double startAngle = Math.Atan2(a.Y, a.X);
            double endAngle = Math.Atan2(b.Y, b.X);
            double middle = Math.Atan2(m.Y, m.X);
            if (inny)
            {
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
        public float Left()
        {
            Coord a = centre - new Coord(radius, 0);
            if (withinArc(a))
            {
                return a.X;
            }
            return Math.Min(start.X, end.X);
        }
        public float Right()
        {
            Coord a = centre + new Coord(radius, 0);
            if (withinArc(a))
            {
                return a.X;
            }
            return Math.Max(start.X, end.X);
        }
        public float Top()
        {
            Coord a = centre - new Coord(0, radius);
            if (withinArc(a))
            {
                return a.Y;
            }
            return Math.Min(start.Y, end.Y);
        }
        public float Bottom()
        {
            Coord a = centre + new Coord(0, radius);
            if (withinArc(a))
            {
                return a.Y;
            }
            return Math.Max(start.Y, end.Y);
        }
        private float getAngle(Coord v)
        {
            Coord a = start - centre;
            Coord b = end - centre;
            Coord m = v - centre;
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
        public override Coord[] intersectCircle(Coord cent, float rad)
        {
            Coord distance = centre - cent;
            if (distance.Length() > radius + rad || distance.Length() < Math.Abs(radius - rad))
            {
                return new Coord[0];
            }
            float a = (radius * radius - rad * rad + distance.LengthSquared()) / (2 * distance.Length());
            float hat = (float)Math.Sqrt(radius * radius - a * a);
            float yehx = centre.X + a * (cent.X - centre.X) / distance.Length();
            float yehy = centre.Y + a * (cent.Y - centre.Y) / distance.Length();
            float yeh3x = yehx + hat * (cent.Y - centre.Y) / distance.Length();
            float yeh3y = yehy - hat * (cent.X - centre.X) / distance.Length();
            Coord res1 = new Coord(yeh3x, yeh3y);
            yeh3x = yehx - hat * (cent.Y - centre.Y) / distance.Length();
            yeh3y = yehy + hat * (cent.X - centre.X) / distance.Length();
            Coord res2 = new Coord(yeh3x, yeh3y);

            if (!withinArc(res1))
            {
                if (!withinArc(res2))
                {
                    return new Coord[0];
                }
                else
                {
                    Coord[] toReturn = new Coord[1];
                    toReturn[0] = res2;
                    return toReturn;
                }
            }
            else if (!withinArc(res2))
            {
                Coord[] toReturn = new Coord[1];
                toReturn[0] = res1;
                return toReturn;
            }
            float angleRes1 = getAngle(res1);
            float angleRes2 = getAngle(res2);
            if (angleRes1 == -1)
            {
                if (angleRes2 == -1)
                {
                    return new Coord[0];
                }
                else
                {
                    Coord[] toReturn = new Coord[1];
                    toReturn[0] = res2;
                    return toReturn;
                }
            }
            else if (angleRes2 == -1)
            {
                Coord[] toReturn = new Coord[1];
                toReturn[0] = res1;
                return toReturn;
            }
            if (angleRes1 < angleRes2)
            {
                Coord[] toReturn = new Coord[2];
                toReturn[0] = res1;
                toReturn[1] = res2;
                return toReturn;
            }
            else
            {
                Coord[] toReturn = new Coord[2];
                toReturn[1] = res1;
                toReturn[0] = res2;
                return toReturn;
            }
        }

        public override Line StopAt(Coord v)
        {
            if (Distance(v).Length() != 0)
            {
                v += Distance(v);
            }
            return new Arc(start, v, centre, inny);
        }
        public override Line StartAt(Coord v)
        {
            if (Distance(v).Length() != 0)
            {
                v += Distance(v);
            }
            return new Arc(v, end, centre, inny);
        }
        public override Line StartStopAt(Coord st, Coord stop)
        {
            Coord dis = Distance(st);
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
        public Coord GetThePointWhereAVerticalLineIntersectsThisArc(float xCoordinateOfTheVerticalLine)
        {
            float disFromCentreX = xCoordinateOfTheVerticalLine - centre.X;
            float hat = (float)(Math.Sqrt(radius * radius - disFromCentreX * disFromCentreX));
            Coord possi1 = new Coord(xCoordinateOfTheVerticalLine, centre.Y + hat);
            Coord possi2 = new Coord(xCoordinateOfTheVerticalLine, centre.Y - hat);
            if (withinArc(possi1))
            {
                return possi1;
            }
            return possi2;
        }
        public Coord GetThePointWhereAHorizontalLineIntersectsThisArc(float yCoordinateOfTheHorizontalLine)
        {
            float disFromCentreY = yCoordinateOfTheHorizontalLine - centre.Y;
            float hat = (float)(Math.Sqrt(radius * radius - disFromCentreY * disFromCentreY));
            Coord possi1 = new Coord(centre.X + hat, yCoordinateOfTheHorizontalLine);
            Coord possi2 = new Coord(centre.X - hat, yCoordinateOfTheHorizontalLine);
            if (withinArc(possi1))
            {
                return possi1;
            }
            return possi2;
        }

        public override float intersectPoint(Line l2)
        {
            float angle = -1;
            if (l2.GetType().Name == "Arc")
            {
                
                Coord distConnect = ((Arc)l2).centre - centre;
                if (distConnect.Length() > radius + ((Arc)l2).radius)
                {
                    return -1;//-1 for false, [0,1] for percent along
                }
                Coord baseConnect = centre - ((Arc)l2).centre;
                if (baseConnect.Length() > 0)
                {
                    Coord[] ret = new Coord[2];
                    float a = (radius * radius - ((Arc)l2).radius * ((Arc)l2).radius + baseConnect.Length() * baseConnect.Length()) / (2 * baseConnect.Length());
                    float h = (float)Math.Sqrt(radius * radius - a * a);
                    Coord p2 = centre + a * (((Arc)l2).centre - centre) / baseConnect.Length();
                    ret[0].X = p2.X + h * (((Arc)l2).centre.Y - centre.Y) / baseConnect.Length();
                    ret[0].Y = p2.Y - h * (((Arc)l2).centre.X - centre.X) / baseConnect.Length();
                    ret[1].X = p2.X - h * (((Arc)l2).centre.Y - centre.Y) / baseConnect.Length();
                    ret[1].Y = p2.Y + h * (((Arc)l2).centre.X - centre.X) / baseConnect.Length();
                    if ((((Arc)l2).withinArc(ret[0])))
                    {
                        angle = getAngle(ret[0]);
                    }
                    if (angle == -1 && (((Arc)l2).withinArc(ret[1])))
                    {
                        angle = getAngle(ret[1]);
                    }
                }
            }
            else
            {
                if (l2.start.X < centre.X + radius)
                {
                    float thingYoullSqrt = l2.start.Y - centre.Y;
                    if (thingYoullSqrt < radius)
                    {
                        float hat = (float)Math.Sqrt(radius * radius - thingYoullSqrt * thingYoullSqrt);
                        Coord one = centre + new Coord(-hat, thingYoullSqrt);
                        Coord two = centre + new Coord(hat, thingYoullSqrt);
                        if (one.X > l2.start.X && withinArc(one))
                        {
                            angle = getAngle(one);
                        }
                        if (two.X < l2.end.X && two.X > l2.start.X && withinArc(two))
                        {
                            angle = getAngle(two);
                        }
                    }
                }
            }
            return angle;
        }
        public override string ToString()
        {
            string toReturn = Level.Vector2ToString(start)+",";
            toReturn += Level.Vector2ToString(end) + ",";
            toReturn += Level.Vector2ToString(centre) + ",";
            toReturn += inny;
            return toReturn;
        }
        public override Coord Distance(Coord v)
        {
            if (!withinArc(v))
            {
                Coord toStart = start - v;
                Coord toEnd = end - v;
                if (toStart.Length() < toEnd.Length())
                {
                    return toStart;
                }
                else
                {
                    return toEnd;
                }
            }
            Coord disFromCent = v - centre;
            float distance = radius - disFromCent.Length();
            disFromCent.Normalize();
            return disFromCent * distance;
        }
        public override bool DrawGrass(SpriteBatch sb, Texture2D t, Coord offset, float size, Polygon[] polys)
        {
            bool ret = false;
            Coord loc = start - offset;
            Coord origin = centre - offset;
            float remaining = size;
            if (inny)
            {
                for (float i = 0; i < length; i += remaining / 2)
                {
                    remaining = Game1.rnd.Next((int)(size / 2), (int)size + 1);
                    byte shade = (byte)Game1.rnd.Next(200, 256);
                    Color c = new Color(shade, shade, shade);
                    Coord rel = loc - origin;
                    rel.Normalize();
                    rel *= radius;
                    loc = origin + rel;
                    float orientation = (float)Math.Atan2(-rel.X, rel.Y);

                    if (rel.Y >= 0)//if its on the bottom of this slice of circle
                    {
                        bool canDraw = true;
                        Coord right = offset + loc;
                        if ((right - centre).X < 0)
                        {
                            right += new Coord(size / 2, -4);
                        }
                        else
                        {
                            right += new Coord(-size / 2, -4);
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
                                sb.Draw(t, loc, null, c, orientation, new Coord(0, t.Height), (float)(remaining / t.Height), SpriteEffects.None, 1);
                            }
                            else
                            {
                                sb.Draw(t, loc, null, c, orientation, new Coord(0, t.Height), (float)(remaining / t.Height), SpriteEffects.FlipHorizontally, 1);
                            }
                        }
                    }

                    Coord normal = loc - origin;
                    Coord shift = new Coord(normal.Y, -normal.X);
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
                    Coord rel = loc - origin;
                    rel.Normalize();
                    rel *= radius - 1;
                    loc = origin + rel;
                    if (rel.Y <= 0)//if its on the top of this slice of circle
                    {
                        if (i > length - remaining)
                        {
                            float orientation = (float)Math.Atan2(rel.X, -rel.Y);
                            ret = true;
                            sb.Draw(t, end - offset, null, Color.White, orientation, new Coord(t.Width, t.Height), (float)(remaining / t.Height), SpriteEffects.None, 1);
                        }
                        else
                        {
                            float orientation = (float)Math.Atan2(rel.X, -rel.Y);
                            bool canDraw = true;
                            Coord right = offset + loc;
                            if ((right - centre).X > 0)
                            {
                                right += new Coord(size / 2, -4);
                            }
                            else
                            {
                                right += new Coord(-size / 2, -4);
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
                                    sb.Draw(t, loc, null, Color.White, orientation, new Coord(0, t.Height), (float)(remaining / t.Height), SpriteEffects.None, 1);
                                }
                                else
                                {
                                    sb.Draw(t, loc, null, Color.White, orientation, new Coord(0, t.Height), (float)(remaining / t.Height), SpriteEffects.FlipHorizontally, 1);
                                }
                            }
                        }
                    }

                    Coord normal = loc - origin;
                    Coord shift = new Coord(-normal.Y, normal.X);
                    shift.Normalize();
                    shift *= remaining / 2;
                    loc += shift;
                }
            }
            return ret;
        }
        public override double AngleStart()
        {
            Coord rel = start - centre;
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
            Coord rel = end - centre;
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
        public override float AngleWith(Line l)
        {
            Coord rel;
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
                Coord tayngent;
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
                Coord dif = l.end - l.start;
                tayngle = (float)Math.Atan2(dif.Y, dif.X);
            }
            tayngle = angle + MathHelper.WrapAngle(tayngle - angle);

            return (angle + tayngle) / 2;
        }
        public override void Draw(Render3D r3d, Texture2D tex, Color c, bool scroll)
        {
            Coord start = this.centre;
            start.Y += radius;
            Coord start2 = start;
            float thickness = 1;
            for (int i = 0; i <= Math.PI * radius * 1.1f; i += (int)thickness)
            {
                if (withinArc(start))
                {
                    r3d.AddTex(tex, 0, start, thickness, c, 1, 0, Coord.Zero, scroll);
                }
                if (withinArc(start2))
                {
                    r3d.AddTex(tex, 0, start2, thickness, c, 1, 0, Coord.Zero, scroll);
                }

                Coord towardsCentre = start - centre;
                Coord perpenRight = new Coord(towardsCentre.Y, -towardsCentre.X);
                perpenRight.Normalize();
                perpenRight *= thickness;
                start += perpenRight;
                towardsCentre = start2 - centre;
                perpenRight = new Coord(towardsCentre.Y, -towardsCentre.X);
                perpenRight.Normalize();
                perpenRight *= thickness;
                start2 -= perpenRight;
            }
        }
        public override void Draw(Render3D r3d, Texture2D tex, Color c, bool scroll, int t, bool dotted)
        {
            Coord start = this.centre;
            start.Y += radius;
            Coord start2 = start;
            float thickness = t;
            for (int i = 0; i <= Math.PI * radius * 1.1f; i += (int)thickness)
            {
                if (withinArc(start))
                {
                    r3d.AddTex(tex, 0, start, thickness, c, 1, 0, Coord.Zero, scroll);
                }
                if (withinArc(start2))
                {
                    r3d.AddTex(tex, 0, start2, thickness, c, 1, 0, Coord.Zero, scroll);
                }

                Coord towardsCentre = start - centre;
                Coord perpenRight = new Coord(towardsCentre.Y, -towardsCentre.X);
                perpenRight.Normalize();
                perpenRight *= thickness;
                start += perpenRight;
                towardsCentre = start2 - centre;
                perpenRight = new Coord(towardsCentre.Y, -towardsCentre.X);
                perpenRight.Normalize();
                perpenRight *= thickness;
                start2 -= perpenRight;
            }
        }
    }
}
