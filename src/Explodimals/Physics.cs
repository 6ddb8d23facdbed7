/*
 * Detects and resolves collisions of round Things with other Things and with Polygons whose edges
 * are StraightLine or Arc. Collides and BounceOff reorder their arguments so that any Polygon
 * comes second, then dispatch to a thing-versus-thing or thing-versus-polygon routine. They ignore
 * pairs of two polygons. The detection routines push overlapping things apart, damp falling speed,
 * and update the supported counter and the avgJumpAngle and avgSurfaceAngle accumulators. The
 * bounce routines work out separation and impulse and write them into pos, posChange, spChange and
 * speed. checkNewPos tests whether a trial move would end inside or within one radius of a
 * polygon, and one overload also tests other things. checkForBounces estimates the deflection a
 * move would get from nearby polygon edges.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;

namespace Explodimals
{
    static class Physics
    {
        /// <summary>
        /// Sums a push-out direction from every polygon edge the thing overlaps and returns it in X
        /// and Y, correcting the thing's position along the way. Z carries an index into
        /// ObjectHandler.materials, found by matching a touched polygon's material name while the
        /// index is still 0. It stays 0 if no edge is touched.
        /// </summary>
        public static Vector3 IntersectsNormal(Thing g1, Polygon[] p)
        {
            Vector3 norm = Vector3.Zero;
            int material = 0;
            for (int j = 0; j < p.Length; j++)
            {
                // A cheap bounds test against the circle that runs before the per-edge work.
                if (p[j].InBounds(g1.pos, g1.radius))
                {
                    // While the centre lies inside the polygon, steps back one radius at a time
                    // against the velocity. The zero-speed test is needed because a zero velocity
                    // gives no direction to step in.
                    while (p[j].Contains(g1.pos) && g1.speed != Vector2.Zero)
                    {
                        Vector2 change = -g1.speed;
                        change.Normalize();
                        change *= g1.radius;
                        g1.pos += change;
                    }
                    for (int i = 0; i < p[j].lines.Length; i++)
                    {
                        // Distance gives the vector from the centre to the nearest point on the
                        // edge, so an overlap means it is shorter than the radius.
                        Vector2 distance = p[j].lines[i].Distance(g1.pos);
                        if (distance.LengthSquared() < g1.radius * g1.radius)
                        {
                            if (material == 0)
                            {
                                for (int k = 0; k < ObjectHandler.materials.Length; k++)
                                {
                                    if (ObjectHandler.materials[k].name == p[j].material.name)
                                    {
                                        material = k;
                                        break;
                                    }
                                }
                            }

                            // Moves the centre straight away from the nearest point by the overlap
                            // depth, leaving it just touching. For example, radius 10 at distance
                            // 7 moves it 3 units.
                            Vector2 rebound = -distance;
                            rebound.Normalize();
                            rebound *= (g1.radius - distance.Length());
                            g1.pos += rebound;

                            // Jump data is gathered only while jumpSpeed equals maxJumpSpeed. The
                            // surface tangent is added only when the edge lies within 45° of
                            // straight below the centre, with positive Y pointing down.
                            if (g1.jumpSpeed == g1.maxJumpSpeed)
                            {
                                g1.avgJumpAngle -= distance;
                                if (Math.Abs(-distance.X) < distance.Y)
                                {
                                    g1.avgSurfaceAngle += new Vector2(distance.Y, -distance.X);
                                }
                            }

                            // A straight edge adds its normal only when that normal points back
                            // toward the centre, meaning the thing is on the normal's side.
                            if (p[j].lines[i].GetType().Name == "StraightLine")
                            {
                                Vector2 n = p[j].lines[i].normal();
                                if (Vector2.Dot(n, distance) < 0)
                                {
                                    norm.X += n.X;
                                    norm.Y += n.Y;
                                }
                            }
                            else
                            {
                                // An inny arc counts when the centre is within its radius, and any
                                // other arc counts when the centre is on or beyond it. Either way
                                // the arc adds the unit direction away from the nearest point.
                                if (((Arc)p[j].lines[i]).inny == true && (((Arc)p[j].lines[i]).centre - g1.pos).Length() <= ((Arc)p[j].lines[i]).radius)
                                {
                                    distance.Normalize();
                                    norm.X -= distance.X;
                                    norm.Y -= distance.Y;
                                    continue;
                                }
                                if (((Arc)p[j].lines[i]).inny == false && (((Arc)p[j].lines[i]).centre - g1.pos).Length() >= ((Arc)p[j].lines[i]).radius)
                                {
                                    distance.Normalize();
                                    norm.X -= distance.X;
                                    norm.Y -= distance.Y;
                                }
                            }
                        }
                    }
                }
            }
            // Z is reused so the material index travels with the 2D normal.
            norm.Z = material;
            return norm;
        }

        /// <summary>
        /// Returns whether the pair overlaps. A Polygon is always moved to the second argument, and
        /// two polygons never collide. Types are told apart by runtime class name.
        /// </summary>
        public static bool Collides(GameObject g1, GameObject g2, bool jump)
        {
            if (g1.GetType().Name == "Polygon")
            {
                if (g2.GetType().Name == "Polygon") { return false; }
                GameObject temp = g1;
                g1 = g2;
                g2 = temp;
            }

            if (g2.GetType().Name == "Polygon")
            {
                return ThingOnPoly((Thing)g1, (Polygon)g2, jump);
            }
            return ThingOnThing((Thing)g1, (Thing)g2, jump);
            
        }

        /// <summary>
        /// Compares the squared distance with the squared radius sum to avoid a square root. On
        /// overlap it damps falling, gathers jump data and returns true. Within a 10% margin on the
        /// squared distance (about 4.9% in distance), it only updates the support counters and
        /// returns false.
        /// </summary>
        public static bool ThingOnThing(Thing g1, Thing g2, bool jump)
        {
            Vector2 dist = g1.pos - g2.pos;

            if (dist.LengthSquared() < (g1.radius + g2.radius) * (g1.radius + g2.radius))
            {
                // dist points from g2 to g1, so dist.Y < 0 means g1 is above g2. A g1 falling onto
                // g2 that was unsupported last step loses one gravity step of downward speed. If
                // it is falling slower than gravity, it stops.
                if (dist.Y < 0 && g1.wasSupported == 0 && g1.speed.Y > 0)
                {
                    if (g1.speed.Y > ObjectHandler.gravity.Y)
                    {
                        g1.speed -= ObjectHandler.gravity;
                    }
                    else
                    {
                        g1.speed.Y = 0;
                    }
                }
                // The same damping for g2 when it is the one above.
                if (dist.Y > 0 && g2.wasSupported == 0 && g2.speed.Y > 0)
                {
                    if (g2.speed.Y > ObjectHandler.gravity.Y)
                    {
                        g2.speed -= ObjectHandler.gravity;
                    }
                    else
                    {
                        g2.speed.Y = 0;
                    }
                }

                // Only g1 gathers jump data, and only when it is level with or above g2. The added
                // direction points from g2 to g1, away from the surface underneath.
                if (g1.canJump)
                {
                    if (jump)
                    {
                        dist.Normalize();
                        if (g1.jumpSpeed == g1.maxJumpSpeed && dist.Y <= 0)
                        {
                            if (jump)
                            {
                                g1.avgJumpAngle += dist;
                                if (Math.Abs(dist.X) < -dist.Y)
                                {
                                    g1.avgSurfaceAngle += new Vector2(-dist.Y, dist.X);
                                }
                            }
                        }
                    }
                }
                return true;
            }
            else if (dist.LengthSquared() <= ((g1.radius + g2.radius) * (g1.radius + g2.radius)) * 1.1f)
            {
                // Near-miss band: the upper object gains support. A contact more than 45° below
                // sets supported to 2 at once, and a shallower one raises it by one, capped at 2.
                // When dist.Y is exactly 0, both objects get the increment.
                if (dist.Y <= 0)
                {
                    if (dist.Y < -Math.Abs(dist.X))
                    {
                        g1.supported = 2;
                    }
                    else
                    {
                        if (g1.supported < 2)
                        {
                            g1.supported++;
                        }
                    }
                }
                if (dist.Y >= 0)
                {
                    if (dist.Y > Math.Abs(dist.X))
                    {
                        g2.supported = 2;
                    }
                    else
                    {
                        if (g2.supported < 2)
                        {
                            g2.supported++;
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Probes from the bottom of the circle straight down by distance and reports whether the
        /// probe crosses the edge. A crossed straight edge counts only if its normal points upward
        /// at least as much as sideways, and a crossed arc always counts.
        /// </summary>
        public static bool SittingOn(Thing g1, Line l, float distance)
        {
            Vector2 posdown = g1.pos;
            posdown.Y += g1.radius;

            Vector2 start = posdown;

            posdown.Y += distance;
            // The probe segment runs from the lower point back up to the bottom of the circle.
            Line ray = new StraightLine(posdown, start);
            if(l.intersects(ray))
            {
                if (l.GetType().Name == "StraightLine")
                {
                    Vector2 normal = l.normal();
                    if(normal.Y > -Math.Abs(normal.X))
                    { return false; }
                    return true;
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// The same downward probe, with a fixed length of 2, run against every edge. The first
        /// crossed edge marks the thing fully supported and returns true, without looking at edge
        /// type or normal.
        /// </summary>
        public static bool SittingOn(Thing g1, Polygon g2, bool jump)
        {
            Vector2 posdown = g1.pos;
            posdown.Y += g1.radius;

            Vector2 start = posdown;

            posdown.Y += 2;
            Line ray = new StraightLine(posdown, start);

            foreach (Line l in g2.lines)
            {
                if (l.intersects(ray))
                {
                    g1.supported = 2;

                    if (g1.canJump)
                    {
                        Vector2 v = l.Distance(g1.pos);
                        v.Normalize();
                        if (g1.jumpSpeed == g1.maxJumpSpeed)
                        {
                            if (jump)
                            {
                                // v points from the centre toward the edge, so subtracting it adds
                                // the direction away from the surface, and the tangent is
                                // subtracted to match.
                                g1.avgJumpAngle -= v;
                                g1.avgSurfaceAngle -= new Vector2(-v.Y, v.X);
                            }
                        }
                    }
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Handles a thing whose circle, grown by 2 units, is within the polygon's bounds. If the
        /// centre is inside, it first pushes out through the edges the thing came through, or falls
        /// back toward lastPos when no edge is crossed. It then returns true if any edge is within
        /// one radius, after damping, jump and support updates like those in ThingOnThing.
        /// </summary>
        private static bool ThingOnPoly(Thing g1, Polygon g2, bool jump)
        {
            if (g2.InBounds(g1.pos, g1.radius + 2))
            {
                if (g2.Contains(g1.pos))
                {
                    Vector2 normal = Vector2.Zero;
                    Vector2 change = g1.speed;
                    change.Normalize();
                    change *= g1.radius;

                    // The segment runs from one radius behind the centre, measured against the
                    // velocity, to the centre. Any edge it crosses is the side the thing entered
                    // through.
                    Line checker = new StraightLine(g1.pos - change, g1.pos);
                    int hit = -1;
                    int count = 0;
                    for (int i = 0; i < g2.lines.Length; i++)
                    {
                        if (checker.intersects(g2.lines[i]))
                        {
                            hit = i;
                            Vector2 dist = g2.lines[hit].Distance(g1.pos);

                            Vector2 rebound = dist;
                            rebound.Normalize();
                            // Moves the centre past the nearest point and a full radius beyond it.
                            // For example, with radius 10 and 3 units inside, the rebound is 13
                            // units and the centre ends 10 units outside.
                            rebound *= g1.radius + dist.Length();

                            // A rebound pointing more than 45° upward means the edge acts as a
                            // floor.
                            if (rebound.Y < -Math.Abs(rebound.X))
                            {
                                g1.supported = 2;
                            }

                            normal = g2.lines[hit].normal();
                            normal.Normalize();
                            if (g1.canJump && g1.jumpSpeed == g1.maxJumpSpeed)
                            {
                                if (jump)
                                {
                                    g1.avgJumpAngle += normal;
                                }
                            }
                            g1.pos += rebound;
                            g1.spChange += normal;
                            // Setting i to -1 restarts the scan from the moved position so several
                            // pushes can follow one another. count stops the loop once it passes
                            // the number of edges.
                            i = -1;
                            count++;
                        }
                        if (count > g2.lines.Length)
                        {
                            break;
                        }
                    }
                    // No edge was crossed. The new speed points from pos back toward lastPos and
                    // keeps the old speed's length. The NaN check skips it when pos equals lastPos
                    // or the speed is zero.
                    if (hit == -1)
                    {
                        Vector2 speed = (g1.lastPos - g1.pos) * ((g1.material.elasticity + g2.material.elasticity) / 2);
                        speed.Normalize();
                        speed *= g1.speed.Length();
                        if (!float.IsNaN(speed.X) && !float.IsNaN(speed.Y))
                        {
                            g1.speed = speed;
                        }

                        Vector2 avg = g1.lastPos - g1.pos;
                        avg.Normalize();
                        // If lastPos is itself inside the polygon, the thing is only lifted one
                        // unit instead of being sent back there.
                        if (g2.Contains(g1.lastPos))
                        {
                            g1.pos.Y -= 1;
                        }
                        else
                        {
                            g1.pos = g1.lastPos;
                        }
                        
                        if (g1.canJump)
                        {
                            if (g1.jumpSpeed == g1.maxJumpSpeed)
                            {
                                if (jump)
                                {
                                    g1.avgJumpAngle += avg;
                                    if (Math.Abs(avg.X) < -avg.Y)
                                    {
                                        g1.avgSurfaceAngle += new Vector2(-avg.Y, avg.X);
                                    }
                                }
                            }
                        }
                    }
                }
                // Contact pass: only the first edge found within one radius is handled, then the
                // loop stops.
                bool help = false;
                foreach (Line l in g2.lines)
                {
                    Vector2 dist = l.Distance(g1.pos);
                    if (dist.LengthSquared() < g1.radius * g1.radius)
                    {
                        if (dist.Y < 0 && g1.wasSupported == 0 && g1.speed.Y > 0)
                        {
                            if (g1.speed.Y > ObjectHandler.gravity.Y)
                            {
                                g1.speed -= ObjectHandler.gravity;
                            }
                            else
                            {
                                g1.speed.Y = 0;
                            }
                        }
                        if (g1.canJump)
                        {
                            dist.Normalize();
                            // Flipped so the vector points from the edge toward the centre,
                            // matching the away-from-surface direction used in ThingOnThing.
                            dist *= -1;
                            if (g1.jumpSpeed == g1.maxJumpSpeed)
                            {
                                if (jump)
                                {
                                    g1.avgJumpAngle += dist;
                                    if (Math.Abs(dist.X) < -dist.Y)
                                    {
                                        g1.avgSurfaceAngle += new Vector2(-dist.Y, dist.X);
                                    }
                                }
                            }
                            // A contact more than 45° below the centre counts as standing on the
                            // polygon. This is only checked for things that can jump.
                            if (-dist.Y > Math.Abs(dist.X))
                            {
                                g1.supported = 2;
                            }
                        }
                        help = true;
                        break;
                    }
                }
                return help;
            }
            return false;
        }

        /// <summary>
        /// Uses the same Polygon-second ordering as Collides, then runs the matching bounce
        /// response. A pair of polygons is left unchanged.
        /// </summary>
        public static void BounceOff(GameObject g1, GameObject g2, GameObject[] p, GameObject[] t)
        {
            if(g1.GetType().Name == "Polygon")
            {
                if(g2.GetType().Name == "Polygon") { return; }
                GameObject temp = g1;
                g1 = g2;
                g2 = temp;
            }

            if (g2.GetType().Name == "Polygon")
            {
                ThingBouncePoly((Thing)g1, (Polygon)g2, p, t);
                return;
            }
            ThingBounceThing((Thing)g1, (Thing)g2, p, t);
        }

        /// <summary>
        /// Works on a copy, so the real thing is not moved. It advances the copy one unit along
        /// speed + v, because the clamp is followed by a normalize. It then returns a reflection
        /// impulse from the first qualifying edge, or v unchanged if none qualifies. The impulse is
        /// -(1+e)·n·(n·speed), with e the mean of the two elasticities. For example, e = 0.5 and
        /// n·speed = -2 give 3·n.
        /// </summary>
        public static Vector2 checkForBounces(Thing gg, GameObject g2, Vector2 v, GameObject[] p, int depth)
        {
            Thing g = gg.Copy();
            g.speed = gg.speed + v;
            if (g.speed.Length() > g.radius)
            {
                g.speed.Normalize();
                g.speed *= g.radius;
            }
            g.speed.Normalize();
            g.pos += g.speed;
            foreach (GameObject gameObject in p)
            {
                Polygon poly = (Polygon)gameObject;

                // Skips g2's own polygon. Equals on the lines arrays compares references, so only
                // the same array object matches.
                if (!poly.lines.Equals(((Polygon)g2).lines))
                {
                    foreach (Line l in poly.lines)
                    {
                        Vector2 dist = l.Distance(g.pos);
                        if (dist.Length() < g.radius)
                        {
                            // An edge qualifies only when its normal points back toward the
                            // centre, so adding the normal shortens the centre-to-edge vector.
                            if ((dist + l.normal()).Length() < dist.Length())
                            {
                                Vector2 v1 = new Vector2(v.X, v.Y);
                                Vector2 v2 = dist;
                                v1.Normalize();
                                v2.Normalize();
                                // Equal unit vectors would make n zero, and a zero n cannot be
                                // normalized.
                                if (v1 != v2)
                                {
                                    Vector2 n = v1 - v2;
                                    n.Normalize();
                                    Vector2 speed = g.speed;
                                    speed.Normalize();
                                    float dot = Vector2.Dot(speed, n);
                                    if (dot < 0)
                                    {
                                        Vector2 vv = (-(1.0f + (g.material.elasticity + poly.material.elasticity) / 2) * n * (Vector2.Dot(n, g.speed)));

                                        return vv;
                                    }
                                    else
                                    {
                                        Vector2 vv = (-(1.0f + (g.material.elasticity + poly.material.elasticity) / 2) * -n * (Vector2.Dot(-n, g.speed)));

                                        return vv;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return v;
        }

        /// <summary>
        /// Variant that checks every polygon. The copy moves by speed + v clamped to at most one
        /// radius rather than to unit length. The result is the reflection impulse added to v. When
        /// speed is exactly perpendicular to n, that edge gives nothing and the scan continues.
        /// </summary>
        public static Vector2 checkForBounces(Thing gg, Vector2 v, GameObject[] p, int depth)
        {
            Thing g = gg.Copy();
            g.speed = gg.speed + v;
            Vector2 sp = g.speed;
            if (g.speed.Length() > g.radius)
            {
                sp.Normalize();
                sp *= g.radius;
            }
            g.pos += sp;
            foreach (GameObject gameObject in p)
            {
                Polygon poly = (Polygon)gameObject;
                foreach (Line l in poly.lines)
                {
                    Vector2 dist = l.Distance(g.pos);
                    if (dist.Length() < g.radius)
                    {
                        if ((dist + l.normal()).Length() < dist.Length())
                        {
                            Vector2 v1 = new Vector2(sp.X, sp.Y);
                            Vector2 v2 = dist;
                            v1.Normalize();
                            v2.Normalize();
                            if (v1 != v2)
                            {
                                Vector2 n = v1 - v2;
                                n.Normalize();
                                Vector2 speed = g.speed;
                                speed.Normalize();
                                float dot = Vector2.Dot(speed, n);
                                if (dot < 0)
                                {
                                    Vector2 vv = (-(1.0f + (g.material.elasticity + poly.material.elasticity) / 2) * n * (Vector2.Dot(n, g.speed)));
                                    Vector2 vvv = vv + v;
                                    return vvv;
                                }
                                else if (dot > 0)
                                {
                                    Vector2 vv = (-(1.0f + (g.material.elasticity + poly.material.elasticity) / 2) * -n * (Vector2.Dot(-n, g.speed)));
                                    Vector2 vvv = vv + v;

                                    return vvv;
                                }
                            }
                        }
                    }
                }
            }
            return v;
        }

        /// <summary>
        /// Returns 0 when moving g by v would put it inside, or within one radius of, a polygon
        /// other than g2. Returns 1 once the push chain is deeper than 4, and 2 when the move is
        /// clear. For the first other thing the moved g would overlap, it asks recursively whether
        /// that thing can move by the same v. On 2 it shifts that thing as a side effect and
        /// returns its result.
        /// </summary>
        public static int checkNewPos(int depth, Thing g, GameObject g2, Vector2 v, GameObject[] p, GameObject[] t)
        {
            if (depth > 4)
            {
                return 1;
            }
            Thing gg = g.Copy();
            gg.pos += v;
            for (int c = 0; c < p.Length; c++)
            {
                bool helper = false;
                if (g2 != null)
                {
                    if (g2.GetType().Name == "Polygon")
                    {
                        // g2's polygon is ignored so the surface being left does not block the
                        // move.
                        if (((Polygon)p[c]).lines.Equals(((Polygon)g2).lines))
                        {
                            helper = true;
                        }
                    }
                }
                if (!helper)
                {
                    if (((Polygon)p[c]).Contains(gg.pos))
                    {
                        return 0;
                    }
                    for (int i = 0; i < ((Polygon)p[c]).lines.Length; i++)
                    {
                        Vector2 dist = ((Polygon)p[c]).lines[i].Distance(gg.pos);
                        if (dist.LengthSquared() < gg.radius * gg.radius)
                        {
                            return 0;
                        }
                    }
                }
            }
            for (int c = 0; c < t.Length; c++)
            {
                bool helper = false;
                // Things are matched by position. Any entry at g's current position is treated as
                // g itself, and one at g2's position as g2, and both are skipped.
                if (t[c].pos.Equals(g.pos))
                {
                    helper = true;
                }
                if (g2 != null)
                {
                    if (g2.GetType().Name == "Thing")
                    {
                        if (t[c].pos.Equals(g2.pos))
                        {
                            helper = true;
                        }
                    }
                }
                if (!helper)
                {
                    if (((gg.pos - t[c].pos).LengthSquared() < (gg.radius + ((Thing)t[c]).radius) * (gg.radius + ((Thing)t[c]).radius)))
                    {
                        // In the recursive call the overlapped thing becomes the mover and g
                        // becomes the one to ignore.
                        int move = checkNewPos(depth + 1, (Thing)t[c], g, v, p, t);
                        if (move == 2)
                        {
                            t[c].pos += v;
                            return 2;
                        }
                        return move;
                    }
                }
            }
            return 2;
        }

        /// <summary>
        /// Polygon-only form: returns 0 when the moved copy is inside or within one radius of any
        /// polygon except g2, and 2 otherwise.
        /// </summary>
        public static int checkNewPos(Thing g, GameObject g2, Vector2 v, GameObject[] p, GameObject[] t)
        {
            Thing gg = g.Copy();
            gg.pos += v;
            for (int c = 0; c < p.Length; c++)
            {
                bool helper = false;
                if (g2 != null)
                {
                    if (g2.GetType().Name == "Polygon")
                    {
                        if (((Polygon)p[c]).lines.Equals(((Polygon)g2).lines))
                        {
                            helper = true;
                        }
                    }
                }
                if (!helper)
                {
                    if (((Polygon)p[c]).Contains(gg.pos))
                    {
                        return 0;
                    }
                    for (int i = 0; i < ((Polygon)p[c]).lines.Length; i++)
                    {
                        Vector2 dist = ((Polygon)p[c]).lines[i].Distance(gg.pos);
                        if (dist.LengthSquared() < gg.radius * gg.radius)
                        {
                            return 0;
                        }
                    }
                }
            }
            return 2;
        }

        /// <summary>
        /// Separates two overlapping things and exchanges impulse and spin. p1 is the whole overlap
        /// along the g1-to-g2 direction. p2 (for g1) and p3 (for g2) split it by mass, so the
        /// heavier thing moves less. For example, overlap 4 with masses 1 and 3 moves g1 back 3 and
        /// g2 forward 1.
        /// </summary>
        private static void ThingBounceThing(Thing g1, Thing g2, GameObject[] p, GameObject[] t)
        {
            Vector2 dist = g2.pos - g1.pos;
            float d = dist.Length();
            float overlap = (g1.radius + g2.radius - d);
            // dist divided by d / overlap is the unit direction scaled to the overlap length.
            Vector2 p1 = dist / (d / overlap);
            Vector2 p2 = -(dist / (d / overlap)) * (g2.mass / (g2.mass + g1.mass));
            Vector2 p3 = (dist / (d / overlap)) * (g1.mass / (g2.mass + g1.mass));
            bool hit1 = false;
            bool hit2 = false;

            Vector2 g1p = Vector2.Zero;
            Vector2 g2p = Vector2.Zero;

            dist.Normalize();
            // support is the closing speed along the contact direction, and only approaching pairs
            // get an impulse. For example, e = 0.5, closing speed 2 and equal masses make glance 3
            // units long, split 1.5 to each thing in opposite directions.
            float support = Vector2.Dot(g1.speed - g2.speed,dist);
            if (support > 0)
            {
                Vector2 glance = (1.0f + (g1.material.elasticity + g2.material.elasticity)/2) *  dist * (Vector2.Dot(g1.speed - g2.speed, dist));
                g1p = -glance * (g2.mass / (g2.mass + g1.mass));
                g2p = glance * (g1.mass / (g2.mass + g1.mass)); 
            }

            // dist.Y > 0 means g2 is below g1. When g1 rests on a fully supported g2 or on
            // anything below it while partly supported, g1 takes all vertical separation at once
            // and g2 gets no vertical impulse, so the lower object is not pushed down.
            if ((g2.supported == 2 && dist.Y > Math.Abs(dist.X)) || (g1.supported > 0 && dist.Y > 0))
            {
                g1.supported = 2;

                p2.Y -= p3.Y;
                p3.Y = 0;

                g2p.Y = 0;

                g1.pos.Y += p2.Y;
                p2.Y = 0;
                hit1 = true;
            }
            else if ((g1.supported == 2 && dist.Y < -Math.Abs(dist.X)) || (g1.supported > 0 && dist.Y < 0))
            {
                // The mirrored case with g2 on top: g2 takes the vertical separation and g1 gets
                // no vertical impulse.
                g2.supported = 2;

                p3.Y -= p2.Y;
                p2.Y = 0;

                g1p.Y = 0;

                g2.pos.Y += p3.Y;
                p3.Y = 0;
                hit2 = true;
            }
            else
            {
                // Otherwise the upper object's support rises by one, capped at 2.
                if (dist.Y <= 0)
                {
                    if (g2.supported < 2)
                    {
                        g2.supported += 1;
                    }
                }
                else if (dist.Y >= 0)
                {
                    if (g1.supported < 2)
                    {
                        g1.supported += 1;
                    }
                }
            }

            // If one share is zero, the other is applied without a checkNewPos test and both count
            // as resolved.
            if (p3 == Vector2.Zero)
            {
                g1.pos += p2;
                hit1 = true;
                hit2 = true;
            }
            else if (p2 == Vector2.Zero)
            {
                g2.pos += p3;
                hit1 = true;
                hit2 = true;
            }
            else
            {
                // Each share is first tried whole. If blocked, only its larger axis is tried at
                // the same length, and the impulse is turned onto that axis with its length kept.
                // When both components are equal in size, no axis fallback is tried.
                int check1 = Physics.checkNewPos(g1, g2, p2, p, t);
                if (check1 == 2)
                {
                    g1.pos += p2;
                    hit1 = true;
                }
                else if (Math.Abs(p2.X) > Math.Abs(p2.Y))
                {
                    Vector2 test = new Vector2(1, 0);
                    if (p2.X < 0)
                    {
                        test.X = test.X * -1;
                    }
                    test *= p2.Length();
                    if (Physics.checkNewPos(g1, g2, test, p, t) == 2)
                    {
                        Vector2 j = new Vector2(1, 0);
                        if (g1p.X < 0)
                        {
                            j.X = j.X * -1;
                        }
                        j *= g1p.Length();
                        g1p = j;
                        g1.pos += test;
                        hit1 = true;
                    }
                }
                else if (Math.Abs(p2.X) < Math.Abs(p2.Y))
                {
                    Vector2 test = new Vector2(0, 1);
                    if (p2.Y < 0)
                    {
                        test.Y = test.Y * -1;
                    }
                    test *= p2.Length();
                    Vector2 j = new Vector2(0, 1);
                    if (g1p.Y < 0)
                    {
                        j.Y = j.Y * -1;
                    }
                    j *= g1p.Length();
                    g1p = j;
                    if (Physics.checkNewPos(g1, g2, test, p, t) == 2)
                    {
                        g1.pos += test;
                        hit1 = true;
                    }
                }
                int check2 = Physics.checkNewPos(g2, g1, p3, p, t);
                if (check2 == 2)
                {
                    g2.pos += p3;
                    hit2 = true;
                }
                else if (Math.Abs(p3.X) > Math.Abs(p3.Y))
                {
                    Vector2 test3 = new Vector2(1, 0);
                    if (p3.X < 0)
                    {
                        test3.X = test3.X * -1;
                    }
                    test3 *= p3.Length();
                    Vector2 j = new Vector2(1, 0);
                    if (g2p.X < 0)
                    {
                        j.X = j.X * -1;
                    }
                    j *= g2p.Length();
                    g2p = j;
                    if (Physics.checkNewPos(g2, g2, test3, p, t) == 2)
                    {
                        g2.pos += test3;
                        hit2 = true;
                    }
                }
                else if (Math.Abs(p3.X) < Math.Abs(p3.Y))
                {
                    Vector2 test3 = new Vector2(0, 1);
                    if (p3.Y < 0)
                    {
                        test3.Y = test3.Y * -1;
                    }
                    test3 *= p3.Length();
                    Vector2 j = new Vector2(0, 1);
                    if (g2p.Y < 0)
                    {
                        j.Y = j.Y * -1;
                    }
                    j *= g2p.Length();
                    g2p = j;
                    if (Physics.checkNewPos(g2, g2, test3, p, t) == 2)
                    {
                        g2.pos += test3;
                        hit2 = true;
                    }
                }
                // A share that cannot be applied to its own thing is pushed onto the other thing
                // in reverse, and the blocked thing's impulse is dropped.
                if (!hit1)
                {
                    if (Physics.checkNewPos(g2, g1, -p2, p, t) == 2)
                    {
                        g2.pos -= p2;
                        g1p = Vector2.Zero;
                        hit1 = true;
                    }
                }
                if (!hit2)
                {
                    if (Physics.checkNewPos(g1, g2, -p3, p, t) == 2)
                    {
                        g2p = Vector2.Zero;
                        g1.pos -= p3;
                        hit2 = true;
                    }
                }
                // If both are still blocked, both shares are applied anyway and all impulse is
                // cleared.
                if (!hit1 && !hit2)
                {
                    g1p = Vector2.Zero;
                    g2p = Vector2.Zero;
                    g1.pos += p2;
                    g2.pos += p3;
                }
            }

            // Rumble and velocity change happen only when some impulse survived. The volume is
            // |p1| / (2·size), capped at 1. The left/right split follows p1.X: pointing fully
            // along +X gives left 1 and right 0, and a purely vertical p1 gives 0.5 to each side.
            if (g1p != Vector2.Zero || g2p != Vector2.Zero)
            {
                if (g1.vibrate != null)
                {
                    float vol = p1.Length() / (g1.size * 2);
                    if (vol > 1) { vol = 1; }

                    float vibL = 0;
                    float vibR = 0;
                    if (p1.X >= 0)
                    {
                        vibL = (p1.X / p1.Length()) * 0.5f + 0.5f;
                        vibR = 1 - vibL;
                        vibL *= vol;
                        vibR *= vol;
                    }
                    else
                    {
                        vibR = (-p1.X / p1.Length()) * 0.5f + 0.5f;
                        vibL = 1 - vibR;
                        vibL *= vol;
                        vibR *= vol;
                    }
                    g1.vibrate.AddVib(vibL, vibR);
                }

                // g1's impulse goes into spChange, while g2's is added straight to speed.
                g1.spChange += g1p;
                g2.speed += g2p;
            }

            // Both nm values are computed before either spin changes, so each uses the other's old
            // spin. Each new spin keeps its own spin times the other material's friction, plus the
            // other's reversed spin scaled by size ratio, one minus the other's friction, and the
            // other's mass share. A nonzero forcedAngle leaves that spin as it is.
            float nm = -g1.rotSp * (g1.size / g2.size) * (1 - g1.material.friction) * (g1.mass / (g1.mass + g2.mass));
            float nm2 = -g2.rotSp * (g2.size / g1.size) * (1 - g2.material.friction) * (g2.mass / (g1.mass + g2.mass));
            if (g2.forcedAngle == 0)
            {
                g2.rotSp = (g2.rotSp * g1.material.friction) + nm;
            }
            if (g1.forcedAngle == 0)
            {
                g1.rotSp = (g1.rotSp * g2.material.friction) + nm2;
            }

            // Cancels small upward speeds, smaller than a quarter of the square root of size,
            // while jumpSpeed equals maxJumpSpeed. For example, size 16 clears upward speeds
            // smaller than 1.
            if (g1.speed.Y < 0 && g1.speed.Y > Math.Sqrt(g1.size) * -0.25 && g1.jumpSpeed == g1.maxJumpSpeed)
            {
                g1.speed.Y = 0;
            }
            if (g2.speed.Y < 0 && g2.speed.Y > Math.Sqrt(g2.size) * -0.25 && g2.jumpSpeed == g2.maxJumpSpeed)
            {
                g2.speed.Y = 0;
            }

            // g1 takes g2's surface and rolling friction when g2 is level with or below it.
            if (g2.pos.Y >= g1.pos.Y)
            {
                g1.surfaceFriction = g2.material.friction;
                g1.rollingFriction = g2.material.rollingFriction;
            }
        }

        /// <summary>
        /// Collects a push-out and a bounce direction from each polygon edge the thing overlaps on
        /// its outer side, using the same edge tests as IntersectsNormal. It averages the push over
        /// the edges hit and applies results through posChange and spChange instead of moving the
        /// thing directly.
        /// </summary>
        private static void ThingBouncePoly(Thing g1, Polygon g2, GameObject[] polys, GameObject[] things)
        {
            Vector2 power = Vector2.Zero;
            Vector2 posback = Vector2.Zero;
            int hits = 0;
            for (int i = 0; i < g2.lines.Length; i++)
            {//see if it even hits it
                Vector2 dist = g2.lines[i].Distance(g1.pos);
                bool help = false;
                if (dist.LengthSquared() < g1.radius * g1.radius)
                {
                    if (g2.lines[i].GetType().Name == "StraightLine")
                    {
                        if (Vector2.Dot(g2.lines[i].normal(), dist) < 0)
                        {
                            help = true;
                        }
                    }
                    else
                    {
                        if (((Arc)g2.lines[i]).inny == true)
                        {
                            Vector2 d = ((Arc)g2.lines[i]).centre - g1.pos;
                            if (d.Length() <= ((Arc)g2.lines[i]).radius)
                            {
                                help = true;
                            }
                        }
                        if (((Arc)g2.lines[i]).inny == false)
                        {
                            if ((((Arc)g2.lines[i]).centre - g1.pos).Length() >= ((Arc)g2.lines[i]).radius)
                            {
                                help = true;
                            }
                        }
                    }
                }
                if (help == true)
                {
                    bool edge = false;
                    //if you're at the link between two lines, only test with the one you're facing
                    Vector2 pos = g1.pos + dist;
                    // Exact vector equality detects a nearest point at an endpoint. The edge is
                    // then skipped if a different edge sharing that endpoint, in any polygon, is
                    // strictly closer.
                    if (pos == g2.lines[i].start || pos == g2.lines[i].end)
                    {
                        for (int j = 0; j < polys.Length; j++)
                        {
                            for (int k = 0; k < ((Polygon)polys[j]).lines.Length; k++)
                            {
                                if (!((Polygon)polys[j]).lines[k].Equals(g2.lines[i]))
                                {
                                    if (((Polygon)polys[j]).lines[k].start == pos || ((Polygon)polys[j]).lines[k].end == pos)
                                    {
                                        Vector2 another = ((Polygon)polys[j]).lines[k].Distance(g1.pos);
                                        if (another.LengthSquared() < dist.LengthSquared())
                                        {
                                            edge = true;
                                        }
                                    }
                                }
                            }
                        }
                    }

                    if (edge == false)
                    {
                        Vector2 hits1 = dist;
                        hits1.Normalize();
                        // Each edge adds its overlap depth pointing away from the edge, and the
                        // sum is later divided by hits. For example, overlaps of 2 and 4 in the
                        // same direction average to 3.
                        posback -= hits1 * (g1.radius - dist.Length());
                        hits += 1;

                        // Edges level with or below the centre raise support by one, up to 2.
                        if (g1.supported < 2)
                        {
                            if (dist.Y >= 0)
                            {
                                if (g1.supported < 2)
                                {
                                    g1.supported++;
                                }
                            }
                        }

                        if (dist.Y > 0)
                        {
                            g1.surfaceFriction = g2.material.friction;
                            g1.rollingFriction = g2.material.rollingFriction;
                        }

                        // An edge adds to the bounce direction only when the thing is moving
                        // toward it.
                        if (Vector2.Dot(g1.speed, -hits1) < 0)
                        {
                            power -= hits1;
                        }
                    }
                }
            }
            if (!posback.Equals(Vector2.Zero))
            {
                Vector2 realposback = posback / hits;
                bool hit = false;
                // The averaged push is tried whole, then as its X part, then as its Y part. Each
                // part is rescaled to the full push length and checked against all polygons except
                // this one, with no things. If all three are blocked, the push is applied anyway.
                if (checkNewPos(g1, g2, realposback, polys, new GameObject[] { }) == 2)
                {
                    g1.posChange += realposback;
                    hit = true;
                }
                else
                {
                    Vector2 test1 = new Vector2(realposback.X, 0);
                    test1.Normalize();
                    test1 *= realposback.Length();
                    // The != 0 guard keeps a NaN axis vector, from normalizing zero, from being
                    // tested.
                    if (realposback.X != 0 && checkNewPos(g1, g2, test1, polys, new GameObject[] { }) == 2)
                    {
                        g1.posChange += test1;
                        hit = true;
                    }
                    else
                    {
                        Vector2 test2 = new Vector2(0, realposback.Y);
                        test2.Normalize();
                        test2 *= realposback.Length();
                        if (realposback.Y != 0 && checkNewPos(g1, g2, test2, polys, new GameObject[] { }) == 2)
                        {
                            g1.posChange += test2;
                            hit = true;
                        }
                    }
                }
                if (!hit)
                {
                    g1.posChange += realposback;
                }
            }
            if (!power.Equals(Vector2.Zero))
            {
                // Only the direction of the summed bounce is kept, as a unit impulse. It is
                // multiplied by 4 on polygons with elasticity above 1.
                power.Normalize();
                if (g2.material.elasticity > 1) { power *= 4; }
                g1.spChange += power;
            }
        }
    }
}
