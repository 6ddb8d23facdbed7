/*
 * Circular physics bomb that explodes once armed and clears terrain. ClassUpdate arms the blast
 * only when flashTimer has reached 999 and the shared ObjectHandler.okayToExplode flag is set.
 * Collision then gathers the Polygon, Thing and Bomb groups from the type table and calls Explode,
 * which backs the body out of what it hit and then either runs NuclearExplosion or cuts each
 * destructable polygon in range with BlowUpPoly. Explode also pushes nearby things and bombs with
 * impulses scaled by distance and by the heaviest polygon in the way. BlowUpPoly only records a
 * cut as an AlteredPoly, and the static Explode2 later turns at most one such record per call into
 * new polygons with physics bodies. Explode and Explode2 both compact the polygon array and
 * rewrite sharesTex indices, so texture sharing survives the reshuffle.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;
using System.Linq;
using Microsoft.Xna.Framework.Content;
using FarseerPhysics;
using FarseerPhysics.Dynamics;
using FarseerPhysics.Factories;
using FarseerPhysics.Common;

namespace Explodimals
{
    /// <summary>
    /// flashTimer drives the bomb's state: -1 waits for a first contact, 0 to 20 cycles the two
    /// flashing textures, and 999 or more is armed and explodes on the next update the shared flag
    /// allows.
    /// </summary>
    class Bomb : GameObject
    {
        /// <summary>
        /// Diameter in display units given to every new bomb; through size it also caps how many
        /// one-unit back-out steps Explode takes.
        /// </summary>
        public float defaultSize = 20;

        /// <summary>
        /// Blast radius in display units: polygons are cut along a circle of this radius around
        /// pos, and other bombs inside it are removed.
        /// </summary>
        public float explosionRadius;
        /// <summary>
        /// Base push strength, divided in Explode by the distance ratio raised to the power 1.5.
        /// </summary>
        float explosionForce;
        /// <summary>
        /// Index of the launching object in group 2 of the object table (ClassUpdate) and in the
        /// Thing array (Collision, Explode); -1 once the bomb is clear of it.
        /// </summary>
        public int Originator;

        public int flashTimer;
        Texture2D tex1;
        Texture2D tex2;

        public Thing thing;

        /// <summary>
        /// Set when another bomb's blast removes this one.
        /// </summary>
        public bool quiet;

        /// <summary>
        /// When set, Explode hands the whole blast to NuclearExplosion instead of cutting polygons.
        /// </summary>
        public bool nuclear;

        /// <summary>
        /// Set by the contact handler: false when both touching fixtures are circles, true
        /// otherwise; chooses whether Explode backs the body out of polygons or out of things.
        /// </summary>
        bool hitPoly;

        /// <summary>
        /// Number of polygons that carried an AlteredPoly after the last Explode call; reset to 0
        /// at its start.
        /// </summary>
        public int polysChanged;

        


        /// <summary>
        /// Contact-fused bomb: flashTimer -1 lets the first contact in Body_OnCollision arm it, and
        /// no flashing textures are stored.
        /// </summary>
        public Bomb(Vector2 p, Vector2 s, int o, float f, float r)
        {
            Initialise(ObjectHandler.materials[5]);

            pos = p;
            explosionRadius = r;
            // speed is used once, as an impulse, when InitialiseBody runs; it is not kept as a
            // velocity.
            speed = s;
            col = Color.White;
            size = defaultSize;
            width = size;
            moving = true;
            Originator = o;
            flashTimer = -1;
            explosionForce = f;
        }

        /// <summary>
        /// Flashing bomb: flashTimer starts at 0, so ClassUpdate alternates tex1 and tex2. The
        /// contact handler only arms bombs whose timer is negative, so contact alone does not set
        /// this one off.
        /// </summary>
        public Bomb(Vector2 p, Vector2 s, int o, float e, float r, Texture2D t1, Texture2D t2)
        {
            Initialise(ObjectHandler.materials[5]);

            pos = p;
            explosionRadius = r;
            speed = s;
            col = Color.White;
            size = defaultSize;
            width = size;
            moving = true;
            Originator = o;
            maxSpeed = size;

            flashTimer = 0;

            

            tex1 = t1;
            tex2 = t2;

            explosionForce = e;
        }

        /// <summary>
        /// Per-frame step: re-enables collision with the launcher once it is clear, advances the
        /// flash cycle, and explodes when armed. Collision writes into the groups of o in place, so
        /// the returned table already holds any new polygon and thing arrays.
        /// </summary>
        public override GameObject[][] ClassUpdate(GameObject[][] o, float timeMultiple)
        {
            if (Originator >= 0)
            {
                Vector2 dist = pos - o[2][Originator].pos;

                float dist2 = dist.LengthSquared();
                float rad1 = size / 2;
                float rad2 = o[2][Originator].size / 2;
                float r = size / 2;
                float r2 = o[2][Originator].size / 2;
                // The launcher counts as clear when the squared centre distance exceeds 1.5 times
                // the squared sum of the radii, that is about 1.22 times the touching distance.
                // Two 20-unit bodies touch at 20 and are clear past about 24.5.
                if (dist.LengthSquared() > ((size / 2) + (o[2][Originator].size / 2)) * ((size / 2) + (o[2][Originator].size / 2)) * 1.5f)
                {
                    // The physics engine resolves contacts with the launcher again; setting
                    // Originator to -1 stops this check.
                    body.RestoreCollisionWith(o[2][Originator].body);
                    Originator = -1;
                }
            }


            // Counts up in steps of 2 from 0. Values 2 to 14 show tex1 for seven updates, 16 to 20
            // show tex2 for three, and at 20 the counter wraps to 0. An armed timer (9999) also
            // passes here and keeps rising, so tex becomes tex2.
            if (flashTimer >= 0)
            {
                flashTimer+=2;

                if (flashTimer >= 15)
                {
                    tex = tex2;
                }
                else
                {
                    tex = tex1;
                }

                if (flashTimer == 20)
                {
                    flashTimer = 0;
                }
            }
            
            // Both an armed timer and the shared flag are needed. Clearing the flag makes any
            // other armed bomb that checks it while it stays false wait.
            if(flashTimer >= 999 && ObjectHandler.okayToExplode)
            {
                // The return value is not needed because Collision stores its arrays into o
                // directly.
                Collision(o, timeMultiple);
                ObjectHandler.okayToExplode = false;
            }
                
            

            return o;
        }

        public override void ClassDraw(Render3D r, Texture2D dot)
        {
        }

        /// <summary>
        /// Two paths. An armed timer (999 or more) explodes at once. A negative timer tests overlap
        /// with things and polygons directly and explodes on the first hit. Both store the
        /// resulting polygon and thing arrays back into o at their group positions.
        /// </summary>
        GameObject[][] Collision(GameObject[][] o, float timeMultiple)
        {
            if (flashTimer >= 999)
            {
                int polys = 0, things = 0;
                Thing[] th = new Thing[0];
                Polygon[] po = new Polygon[0];
                Bomb[] bl = new Bomb[0];

                // Each group is found by its name in ObjectHandler.types and copied into a typed
                // array; polys and things stay 0 if no group has that name.
                for (int i = 0; i < ObjectHandler.numTypes; i++)
                {
                    if (ObjectHandler.types[i] == "Polygon")
                    {
                        polys = i;
                        po = new Polygon[o[i].Length];
                        for (int j = 0; j < o[i].Length; j++)
                        {
                            po[j] = (Polygon)o[i][j];
                        }
                    }
                    if (ObjectHandler.types[i] == "Thing")
                    {
                        things = i;
                        th = new Thing[o[i].Length];
                        for (int j = 0; j < o[i].Length; j++)
                        {
                            th[j] = (Thing)o[i][j];
                        }
                    }
                    if (ObjectHandler.types[i] == "Bomb")
                    {
                        bl = new Bomb[o[i].Length];
                        for (int j = 0; j < o[i].Length; j++)
                        {
                            bl[j] = (Bomb)o[i][j];
                        }
                    }
                }


                // remove is set before Explode so that Explode's pass over bo skips this bomb
                // instead of marking it quiet.
                remove = true;
                po = Explode(po, th, bl,  timeMultiple);
                if (remove)
                    speed = Vector2.Zero;


                // Explode may drop, add or reorder polygons, so the new array replaces the group;
                // things are changed through the same objects.
                o[polys] = po;
                o[things] = th;
                return o;
            }

            if (flashTimer < 0)
            {
                int polys = 0, things = 0;
                Thing[] th = new Thing[0];
                Polygon[] po = new Polygon[0];
                Bomb[] bl = new Bomb[0];

                for (int i = 0; i < ObjectHandler.numTypes; i++)
                {
                    if (ObjectHandler.types[i] == "Polygon")
                    {
                        polys = i;
                        po = new Polygon[o[i].Length];
                        for (int j = 0; j < o[i].Length; j++)
                        {
                            po[j] = (Polygon)o[i][j];
                        }
                    }
                    if (ObjectHandler.types[i] == "Thing")
                    {
                        things = i;
                        th = new Thing[o[i].Length];
                        for (int j = 0; j < o[i].Length; j++)
                        {
                            th[j] = (Thing)o[i][j];
                        }
                    }
                    if (ObjectHandler.types[i] == "Bomb")
                    {
                        bl = new Bomb[o[i].Length];
                        for (int j = 0; j < o[i].Length; j++)
                        {
                            bl[j] = (Bomb)o[i][j];
                        }
                    }
                }

                // A thing other than the launcher that contains the centre is marked hit and
                // triggers the blast. Once the centre is outside the launcher, the launcher is no
                // longer exempt.
                for (int i = 0; i < th.Length; i++)
                {
                    if (th[i].Inside(pos))
                    {
                        if (i != Originator)
                        {
                            th[i].hit = true;
                            remove = true;
                            speed = Vector2.Zero;

                            po = Explode(po, th, bl, timeMultiple);
                            

                            o[polys] = po;
                            o[things] = th;
                            return o;
                        }
                    }
                    else
                    {
                        if (i == Originator)
                        {
                            Originator = -1;
                        }
                    }
                }


                // A polygon is tested only when its bounds come within the bomb's radius. It
                // explodes the bomb when the centre is inside it or when any edge is closer than
                // the bomb's radius.
                foreach (Polygon p in po)
                {
                    if (p.InBounds(pos, size / 2))
                    {
                        if (p.Contains(pos))
                        {
                            remove = true;
                            speed = Vector2.Zero;
                            po = Explode(po, th, bl, timeMultiple);
                            o[polys] = po;
                            o[things] = th;
                            return o;
                        }

                        foreach (Line l in p.lines)
                        {
                            Vector2 dist = l.Distance(pos);
                            if (dist.Length() < size / 2)
                            {
                                pos -= dist;
                                remove = true;
                                speed = Vector2.Zero;
                                po = Explode(po, th, bl, timeMultiple);
                                o[polys] = po;
                                o[things] = th;
                                return o;
                            }
                        }
                    }
                }
            }
            return o;
        }

        /// <summary>
        /// Angle in radians in the range -π to π, measured from the +X axis.
        /// </summary>
        float angleFromV2(Vector2 v)
        {
            return (float)Math.Atan2(v.Y, v.X);
        }

        /// <summary>
        /// Sorts crossing points by angle around pos and rotates the result to begin at slot s. For
        /// angles 0.5, -1, 2: the first swap moves the 0.5 point to slot 1 and sets s to 1. The
        /// sorted list is -1, 0.5, 2, and the output is 0.5, 2, -1. Z, the line index, travels with
        /// each point.
        /// </summary>
        Vector3[] OrderPoints(Vector3[] p)
        {
            float[] a = new float[p.Length];
            Vector3[] b1 = new Vector3[p.Length];
            Vector3[] o = new Vector3[p.Length];

            // s is the slot the output starts from. It moves to j whenever the point in slot s is
            // swapped forward from slot i.
            int s = 0;
            for(int i = 0; i < p.Length; i++)
            {
                b1[i] = p[i];
                Vector2 dist = new Vector2(p[i].X, p[i].Y);
                dist -= pos;
                a[i] = angleFromV2(dist);

                float test = a[i];
            }

            // Exchange sort by ascending angle, keeping b1 and a in step.
            for (int i = 0; i < p.Length; i++)
            {
                for(int j = i+1; j < p.Length; j++)
                {
                    if (a[j] < a[i])
                    {
                        if (i == s)
                        {
                            s = j;
                        }

                        Vector3 store1 = b1[i];
                        float store2 = a[i];

                        b1[i] = b1[j];
                        a[i] = a[j];

                        b1[j] = store1;
                        a[j] = store2;
                    }
                }
            }

            // Copies the sorted points starting at slot s and wrapping past the end.
            for (int i = 0; i < b1.Length; i++)
            {
                int p1 = i + s;
                if (p1 >= b1.Length)
                    p1 -= b1.Length;

                o[i] = b1[p1];
            }

            return o;
        }

        

        /// <summary>
        /// Prepares a cut without making it. Returns null when no edge crosses the blast circle and
        /// every vertex is inside it. Returns p unchanged when there is no crossing and some vertex
        /// is outside, or when the crossing count is odd. Otherwise returns p carrying an
        /// AlteredPoly with the crossings, ordered by angle, for Explode2 to finish through
        /// FinishBlowUp. Curved edges that start inside the blast may be replaced on p itself.
        /// </summary>
        Polygon BlowUpPoly(Polygon p)
        {
            Line[] lines = p.lines;

            AlteredPoly ap = new AlteredPoly();
            

            ap.explosionRadius = explosionRadius;
            ap.toosmall = false;

            // Crossings that land on a vertex are dropped below, so the centre is moved one unit
            // in a random direction until no vertex lies exactly on the circle. The move stays in
            // the bomb's pos, so later polygons and the impulses in Explode use the shifted
            // centre.
            bool onLine = true;
            while (onLine)
            {
                onLine = false;
                for (int i = 0; i < p.lines.Length; i++)
                {
                    Vector2 dist = p.lines[i].start - pos;
                    if (dist.LengthSquared() == explosionRadius * explosionRadius)
                    {
                        onLine = true;
                        break;
                    }
                }

                if (onLine)
                {
                    // Next(-100, 100) gives -100 to 99 on each axis; normalising turns this into a
                    // one-unit step.
                    float x = Game1.rnd.Next(-100, 100);
                    float y = Game1.rnd.Next(-100, 100);
                    Vector2 vec = new Vector2(x, y);
                    vec.Normalize();

                    pos += vec;
                }

            }
            ap.pos = pos;
            // Square around the blast with side twice the radius and corner truncated to int:
            // radius 50 at (120.7, 80.2) gives (70, 30, 100, 100).
            ap.rect = new Rectangle((int)(pos.X - explosionRadius), (int)(pos.Y - explosionRadius), (int)explosionRadius * 2, (int)explosionRadius * 2);

            ap.intersects = new Vector3[0];

            for (int i = 0; i < p.lines.Length; i++)
            {
                bool same = false;

                // Each crossing is stored as (x, y, edge index), so later steps know which edge it
                // lies on.
                Vector2[] v = p.lines[i].intersectCircle(pos, explosionRadius);
                if (v.Length == 2)
                {
                    // Two equal points mean the circle only touches the edge, and neither is kept.
                    // Otherwise a point equal to either endpoint is dropped and the other is kept.
                    if (v[0] == v[1])
                        same = true;
                    else if (v[0] == p.lines[i].start || v[0] == p.lines[i].end)
                    {
                        Vector2[] v_ = new Vector2[1];
                        v_[0] = v[1];
                        v = v_;
                    }
                    else if (v[1] == p.lines[i].start || v[1] == p.lines[i].end)
                    {
                        Vector2[] v_ = new Vector2[1];
                        v_[0] = v[0];
                        v = v_;
                    }
                }

                // A single crossing that falls on an endpoint is also ignored.
                if (v.Length == 1)
                {
                    if (v[0] == p.lines[i].start || v[0] == p.lines[i].end)
                        same = true;
                }

                if (!same)
                {
                    // Grows the array by copying, because one edge adds zero, one or two
                    // crossings.
                    Vector3[] c1 = new Vector3[ap.intersects.Length + v.Length];

                    for (int j = 0; j < ap.intersects.Length; j++)
                    {
                        c1[j] = ap.intersects[j];
                    }

                    for (int j = ap.intersects.Length; j < c1.Length; j++)
                    {
                        c1[j] = new Vector3(v[j - ap.intersects.Length].X, v[j - ap.intersects.Length].Y, i);
                    }

                    ap.intersects = c1;
                }
            }

            // No crossings: the polygon is removed only when every vertex is strictly inside the
            // radius. A vertex at or beyond the radius keeps it unchanged and without an
            // AlteredPoly.
            if (ap.intersects.Length == 0)
            {
                bool remove = true;
                foreach(Line l in p.lines)
                {
                    Vector2 dist = l.start - pos;
                    if(dist.Length() >= explosionRadius)
                    {
                        remove = false;
                        break;
                    }
                }

                if (remove)
                {
                    return null;
                }
                else
                {
                    return p;
                }
            }



            // An odd number of crossings leaves the polygon uncut.
            if (ap.intersects.Length % 2 == 1)
            {
                return p;
            }

            Vector3[] c2;
            // Two crossings are kept in edge order without sorting.
            if (ap.intersects.Length > 2)
            {
                c2 = OrderPoints(ap.intersects);
            }
            else
            {
                c2 = ap.intersects;
            }

            ap.ordered = c2;

            // on is cleared below when every vertex is inside the blast. startPoint is where the
            // walk around the edges begins.
            ap.on = true;
            ap.startPoint = p.lines[0].start;
            ap.doubleDip = false;

            

            int k = 0;
            ap.LineChecked = new bool[p.lines.Length];

            // k counts vertices inside the blast. A straight edge starting inside is marked
            // consumed. A curved edge starting inside is trimmed to start at its first crossing
            // and stays open, and doubleDip records when that edge is edge 0. A curved edge with
            // no crossing is marked consumed.
            for (int i = 0; i < p.lines.Length; i++)
            {
                Vector2 dist = p.lines[i].start - pos;
                if (dist.Length() < explosionRadius)
                {
                    k++;

                    if (p.lines[i].GetType().Name == "StraightLine")
                    {
                        ap.LineChecked[i] = true;
                    }
                    else
                    {
                        bool found = false;

                        for (int j = 0; j < ap.intersects.Length; j++)
                        {
                            if (ap.intersects[j].Z == i)
                            {
                                found = true;
                                p.lines[i] = p.lines[i].StartAt(new Vector2(ap.intersects[j].X, ap.intersects[j].Y));

                                if (i == 0)
                                {
                                    ap.doubleDip = true;
                                }
                                break;
                            }
                        }

                        if (!found)
                        {
                            ap.LineChecked[i] = true;
                        }
                    }
                }

            }

            // When every vertex is inside, no original corner remains, so the walk starts at the
            // first crossing.
            if (k == p.lines.Length)
            {
                ap.on = false;
                ap.startPoint = new Vector2(ap.intersects[0].X, ap.intersects[0].Y);
            }

            // Edge count of the result: the original edges, plus one per crossing, minus the edges
            // whose start is inside. For 4 edges, 2 crossings and 1 vertex inside: 4 + 2 - 1 = 5.
            ap.totalLines = p.lines.Length + ap.intersects.Length - k;

            p.alteredPoly = ap;

            return p;
        }

        /// <summary>
        /// Whole-level blast that ignores the radius for removal. Every pending bomb is removed,
        /// every Thing after index 0 with animal 0 or more is hidden and its body disposed, and the
        /// other things are tinted dark grey and sped away from pos. Only non-destructable polygons
        /// are returned, also tinted.
        /// </summary>
        public Polygon[] NuclearExplosion(Polygon[] o, Thing[] th, Bomb[] bo)
        {
            Color c = new Color(40, 40, 40);
            Game1.refl.lastScroll.X -= 1;
            // 45 here, against 4 for an ordinary blast.
            ObjectHandler.flash = 45;

            // Bombs already marked for removal are left as they are.
            foreach (Bomb b in bo)
            {
                if (!b.remove)
                {
                    b.remove = true;
                    b.speed = Vector2.Zero;
                }

            }

            // Starts at 1, so the Thing at index 0 is never hidden here. Hidden things are flagged
            // ignore, which also keeps them out of the push loop below, and parked above and left
            // of the origin at minus their size.
            for (int i = 1; i < th.Length; i++)
            {
                if (th[i].animal >= 0)
                {
                    th[i].seen = true;
                    th[i].ignore = true;
                    th[i].pos = new Vector2(-th[i].size, -th[i].size);
                    th[i].body.Dispose();
                }
            }

            foreach (Thing t in th)
            {
                if (!t.ignore)
                {

                    t.col = c;
                    Vector2 dist = t.pos - pos;
                    // The distance ratio clamps to 1 within the radius plus the thing's radius.
                    // With radius 100, thing radius 20 and distance 240: 240 / 120 = 2, and the
                    // force is divided by 2^1.5 ≈ 2.83. Anything within 120 gets the full force.
                    float rat = Math.Max(dist.Length(), explosionRadius + t.radius);
                    rat /= explosionRadius + t.radius;
                    float st5 = explosionForce / (float)Math.Pow(rat, 1.5f);
                    Line st3 = new StraightLine(t.pos, pos);

                    float largestMass = 0;

                    // largestMass stays 0, so no polygon shields a thing from this blast.
                    st5 *= 1 - largestMass / 2;

                    dist.Normalize();
                    // Adds to speed rather than applying an impulse, and divides by the square
                    // root of the thing's mass: mass 4 gets half the push of mass 1.
                    Vector2 speed = 2 * dist * explosionRadius * st5 * (float)Math.Sqrt(1f / t.mass);
                    t.speed += speed;
                }
            }

            // Two passes: count survivors to size the array, then dispose the destructable bodies
            // and copy the rest in their original order.
            int newLength = 0;
            foreach (Polygon p in o)
            {
                if (!p.material.destructable)
                    newLength += 1;
            }

            Polygon[] newPolys = new Polygon[newLength];
            int k = 0;
            foreach (Polygon p in o)
            {
                if (p.material.destructable)
                {
                    p.body.Dispose();
                }
                else
                {
                    p.col = c;
                    newPolys[k] = p;
                    k++;
                }
            }

            return newPolys;
        }


        /// <summary>
        /// Cuts p at once and returns the pieces. It uses the same crossing search and vertex
        /// bookkeeping as BlowUpPoly, then walks the edges to trace each surviving outline. An
        /// empty result means the polygon was destroyed, and p alone in the array means it was left
        /// uncut.
        /// </summary>
        Polygon[] BlowUpPolyOLD(Polygon p, int index)
        {
            // rect is passed to GetBounds for the first kept piece when p owns its texture.
            Rectangle rect = new Rectangle((int)(pos.X - explosionRadius), (int)(pos.Y - explosionRadius), (int)explosionRadius * 2, (int)explosionRadius * 2);

            bool onLine = true;
            while (onLine)
            {
                onLine = false;
                foreach (Line l in p.lines)
                {
                    Vector2 dist = l.start - pos;
                    if (dist.Length() == explosionRadius)
                    {
                        onLine = true;
                        break;
                    }
                }

                if (onLine)
                {
                    float x = Game1.rnd.Next(-100, 100);
                    float y = Game1.rnd.Next(-100, 100);
                    Vector2 vec = new Vector2(x, y);
                    vec.Normalize();

                    pos += vec;
                }

            }
            Vector3[] c = new Vector3[0];

            for (int i = 0; i < p.lines.Length; i++)
            {
                bool same = false;

                Vector2[] v = p.lines[i].intersectCircle(pos, explosionRadius);
                
                    if (v.Length == 2)
                    {
                        if (v[0] == v[1])
                            same = true;
                        else if (v[0] == p.lines[i].start || v[0] == p.lines[i].end)
                        {
                            Vector2[] v_ = new Vector2[1];
                            v_[0] = v[1];
                            v = v_;
                        }
                        else if (v[1] == p.lines[i].start || v[1] == p.lines[i].end)
                        {
                            Vector2[] v_ = new Vector2[1];
                            v_[0] = v[0];
                            v = v_;
                        }
                    }

                        if (v.Length == 1)
                        {
                            if (v[0] == p.lines[i].start || v[0] == p.lines[i].end)
                                same = true;
                        }

                        if (!same)
                        {
                            Vector3[] c1 = new Vector3[c.Length + v.Length];

                            for (int j = 0; j < c.Length; j++)
                            {
                                c1[j] = c[j];
                            }

                            for (int j = c.Length; j < c1.Length; j++)
                            {
                                c1[j] = new Vector3(v[j - c.Length].X, v[j - c.Length].Y, i);
                            }

                            c = c1;
                        }
                    }

                    if (c.Length == 0)
                    {
                        bool remove = true;
                        foreach (Line l in p.lines)
                        {
                            Vector2 dist = l.start - pos;
                            if (dist.Length() >= explosionRadius)
                            {
                                remove = false;
                                break;
                            }
                        }

                        if (remove)
                        {
                            return new Polygon[0];
                        }
                        else
                        {
                            Polygon[] o = new Polygon[1];
                            o[0] = p;
                            return o;
                        }
                    }

                    Vector3[] c2;
                    if (c.Length > 2)
                    {
                        c2 = OrderPoints(c);
                    }
                    else
                    {
                        c2 = c;
                    }

                    bool on = true;

                    Vector2 startPoint = p.lines[0].start;

                    // Room for one piece per original edge; only the first poly entries are
                    // returned.
                    Polygon[] polys = new Polygon[p.lines.Length];

                    int poly = 0;


                    bool doubleDip = false;

                    int k = 0;
                    bool[] LineChecked = new bool[p.lines.Length];

                    for (int i = 0; i < p.lines.Length; i++)
                    {
                        Vector2 dist = p.lines[i].start - pos;
                        if (dist.Length() < explosionRadius)
                        {
                            k++;

                            if (p.lines[i].GetType().Name == "StraightLine")
                            {
                                LineChecked[i] = true;
                            }
                            else
                            {
                                bool found = false;
                                foreach (Vector3 a in c)
                                {
                                    if (a.Z == i)
                                    {
                                        found = true;
                                        p.lines[i] = p.lines[i].StartAt(new Vector2(a.X, a.Y));

                                        if (i == 0)
                                        {
                                            doubleDip = true;
                                        }
                                        break;
                                    }
                                }

                                if (!found)
                                {
                                    LineChecked[i] = true;
                                }
                            }
                        }

                    }

                    if (k == p.lines.Length)
                    {
                        on = false;
                        startPoint = new Vector2(c[0].X, c[0].Y);
                    }
                    
                    int t;
                    int r = (p.lines.Length + c.Length - k);




                    // ls collects the edges of the piece being traced. n is the current edge of p,
                    // lineNum the next slot in ls, done the count of edges emitted so far (the
                    // loop stops at r), and end the index in c of the crossing last arrived at.
                    Line[] ls = new Line[r + 1];
                    int n = 0; //which line in p we're at
                    int lineNum = 0;
                    int done = 0;

                    int end = -1;
                    int stop = 0;

                    // An odd crossing count returns p uncut.
                    if (c.Length % 2 == 1)
                    {
                        Polygon[] p_ = new Polygon[1];
                        p_[0] = p;
                        return p_;
                    }

                    bool doubleStop = false;

                    int curve = 0;

                    // Each step either copies edge n, joined to the previous end, and moves on, or
                    // cuts edge n at its next crossing. In the cut case it adds an arc around pos
                    // from that crossing to the crossing just before it in angular order, then
                    // jumps to the edge holding that crossing. When the traced outline closes, it
                    // becomes a piece.
                    if (on)
                    {
                        while (done < r)
                        {
                            int new_ = 0;

                            if (n >= p.lines.Length)
                                n -= p.lines.Length;



                            // Unless the walk has just resumed inside the blast or after a gap, or
                            // has just arrived by an arc, edges whose start is inside the radius
                            // (0.0001 tolerance) are skipped. When a skipped edge began at
                            // startPoint, startPoint moves to the next edge's start.
                            if (!doubleDip && !doubleStop && curve == 0)
                            {
                                while ((p.lines[n].start - pos).Length() < explosionRadius + 0.0001f)
                                {
                                    n = n + 1;

                                    if (p.lines[n - 1].start == startPoint)
                                    {
                                        if (n >= p.lines.Length)
                                            n -= p.lines.Length;

                                        startPoint = p.lines[n].start;
                                    }

                                    if (n >= p.lines.Length)
                                        n -= p.lines.Length;
                                }
                            }

                            int l = -1;

                            int t2 = -1;

                            // Searches edge n for a crossing after the one last arrived at.
                            // Matches are passed over, clearing doubleDip and doubleStop and
                            // lowering curve, until neither flag is set and curve is at most 1;
                            // then the match is taken.
                            for (int m = end + 1; m < c.Length; m++)
                            {
                                if (c[m].Z == n)
                                {
                                    if (!doubleDip && !doubleStop && curve <= 1)
                                    {
                                        l = m;
                                        break;
                                    }
                                    else
                                    {
                                        doubleDip = false;
                                        doubleStop = false;
                                        curve -= 1;
                                    }
                                }
                            }
                            // curve only affects the first search after an arc.
                            curve = 0;

                            // No crossing ahead on this edge: it is copied whole, restarted at the
                            // previous edge's end when the two do not meet.
                            if (l < 0)
                            {
                                if (lineNum > 0)
                                {
                                    if (p.lines[n].start != ls[lineNum - 1].end)
                                    {
                                        ls[lineNum] = p.lines[n].StartAt(ls[lineNum - 1].end);
                                    }
                                    else
                                    {
                                        ls[lineNum] = p.lines[n];
                                    }
                                }
                                else
                                {
                                    ls[lineNum] = p.lines[n];
                                }

                                LineChecked[n] = true;
                                new_ = 1;
                                n += 1;
                            }
                            else
                            {
                                // t2 is the crossing just before c[l] in angular order, wrapping
                                // to the last one; the arc runs from c[l] to it.
                                for (t = 0; t < c.Length; t++)
                                {
                                    if (c2[t] == c[l])
                                    {
                                        t2 = t - 1;
                                        break;
                                    }
                                }

                                if (t2 < 0)
                                {
                                    t2 += c2.Length;
                                }

                                if (lineNum > 0)
                                {
                                    if (p.lines[n].start != ls[lineNum - 1].end)
                                    {
                                        ls[lineNum] = p.lines[n].StartStopAt(ls[lineNum - 1].end, v3tov2(c[l]));
                                    }
                                    else
                                    {
                                        ls[lineNum] = p.lines[n].StopAt(v3tov2(c[l]));
                                    }
                                }
                                else
                                {
                                    ls[lineNum] = p.lines[n].StopAt(v3tov2(c[l]));
                                }

                                LineChecked[n] = true;

                                // The arc is added only while two more edges fit within r;
                                // otherwise only the cut edge is emitted.
                                if (lineNum + 2 <= r)
                                {
                                    ls[lineNum + 1] = new Arc(v3tov2(c[l]), v3tov2(c2[t2]), pos, true);

                                    new_ = 2;
                                }


                                // The walk continues on the edge that holds the arc's end
                                // crossing.
                                n = (int)c2[t2].Z;


                                // curve counts the crossings on that edge in c up to and including
                                // the arrival crossing; the next search passes over curve - 1
                                // matches before taking one.
                                for (t = 0; t < c.Length; t++)
                                {
                                    if (c[t].Z == n)
                                    {
                                        curve += 1;
                                    }

                                    if (c[t] == c2[t2])
                                    {
                                        break;
                                    }
                                }

                                // end becomes the index in c of the arrival crossing, taking the
                                // last match if it appears more than once.
                                for (t = 0; t < c.Length; t++)
                                {
                                    if (c[t] == c2[t2])
                                    {
                                        end = t;
                                    }
                                }
                            }

                            lineNum += new_;
                            done += new_;

                            // The outline is closed when the last edge ends within 0.1 of the
                            // first edge's start.
                            Vector2 check = ls[lineNum - 1].end - ls[0].start;

                            if (check.Length() < 0.1)
                            {
                                Line[] lt = new Line[lineNum];
                                for (int j = 0; j < lt.Length; j++)
                                {
                                    lt[j] = ls[j];
                                }

                                Polygon p2 = new Polygon(lt, p.gd, p.material);

                                Vector2 size = p2.Size();

                                // Pieces whose Size vector is 16 or shorter are dropped.
                                if (size.Length() > 16)
                                {
                                    // The first kept piece is a copy of p and keeps its texture.
                                    // It computes bounds from rect when p owns its texture, or
                                    // sets index to p's owner otherwise. Later pieces are built
                                    // with index so they share that texture.
                                    if (poly == 0)
                                    {
                                        polys[poly] = p.CopyPoly(lt);

                                        if (p.sharesTex < 0)
                                        {
                                            polys[poly].GetBounds(rect);
                                        }
                                        else
                                        {
                                            index = p.sharesTex;
                                        }
                                    }
                                    else
                                    {
                                        polys[poly] = new Polygon(lt, p.gd, p.material, index);
                                    }

                                    poly += 1;
                                }

                                // Resets for the next piece: the walk resumes at the first edge
                                // not yet used. doubleDip is set when that edge starts inside the
                                // blast, doubleStop when it does not meet the previous edge's end,
                                // and end goes back to 0.
                                doubleDip = false;

                                lineNum = 0;

                                if (stop >= p.lines.Length)
                                    stop -= p.lines.Length;

                                n = 0;
                                for (int i = 0; i < LineChecked.Length; i++)
                                {
                                    if (!LineChecked[i])
                                    {
                                        n = i;
                                        break;
                                    }
                                }

                                Vector2 d = p.lines[n].start - pos;

                                if (d.Length() < explosionRadius)
                                {
                                    doubleDip = true;
                                }

                                int l1 = n - 1;
                                if (l1 < 0)
                                    l1 = p.lines.Length - 1;

                                Vector2 d1 = p.lines[n].start - p.lines[l1].end;

                                if (d1.Length() > 0.1)
                                {
                                    doubleStop = true;
                                }

                                startPoint = p.lines[n].start;

                                ls = new Line[p.lines.Length + c.Length];
                                end = 0;
                            }
                        }
                    }
                    else
                    {
                        // Every vertex is inside. Each consecutive pair of crossings, in edge
                        // order rather than angular order, becomes a lens made of the edge between
                        // them and an arc back. Four crossings give two pieces.
                        poly = c.Length / 2;
                        polys = new Polygon[poly];
                        int poly2 = 0;
                        for (int i = 1; i < c.Length; i += 2)
                        {
                            Line[] l = new Line[2];
                            l[0] = p.lines[(int)c[i].Z].StartStopAt(v3tov2(c[i - 1]), v3tov2(c[i]));
                            l[1] = new Arc(l[0].end, l[0].start, pos, true);
                            polys[poly2] = new Polygon(l, p.gd, p.material);
                            poly2++;
                        }
                    }

                    // Trims the array to the number of pieces actually made.
                    Polygon[] polys2 = new Polygon[poly];
                    for (int j = 0; j < poly; j++)
                    {
                        polys2[j] = polys[j];
                    }

                    return polys2;
            }

        /// <summary>
        /// Finishes cuts that Explode recorded. The first polygon carrying an AlteredPoly has its
        /// body disposed and is replaced by the pieces FinishBlowUp returns, each given a new
        /// physics body. Every other polygon is copied across, and sharesTex indices are rewritten
        /// to match the new positions.
        /// </summary>
        public static Polygon[] Explode2(Polygon[] o)
        {


            Polygon[] np = new Polygon[o.Length];
            int n = 0;

            // Only the first polygon with an AlteredPoly is finished per call; others keep their
            // record for a later call.
            bool altered = false;

            for (int p = 0; p < o.Length; p++)
            {
                // n2 is the output index where this input polygon's result begins; sharesTex
                // values that point at p are remapped to it after the step.
                int n2 = n;

                if (o[p].alteredPoly != null && !altered)
                {
                    o[p].body.Dispose();
                    altered = true;
                    // FinishBlowUp receives the output index n that the pieces will occupy.
                    Polygon[] np2 = o[p].alteredPoly.FinishBlowUp(o[p], n);


                    // A single piece simply takes p's slot.
                    if (np2.Length == 1)
                    {
                        np[n] = np2[0];

                        np[n].InitialiseBody(ObjectHandler.world);
                        n += 1;
                    }
                    else
                    {
                        int q;
                        if (np2.Length > 1)
                        {
                            // Extra pieces share p's texture, or the texture of p's owner if p
                            // itself was sharing one.
                            q = p;

                            if (o[q].sharesTex >= 0)
                            {
                                q = o[q].sharesTex;
                            }

                            for (int i = 1; i < np2.Length; i++)
                            {
                                np2[i].sharesTex = q;

                                for (int k = 0; k < o.Length; k++)
                                {
                                    if (o[k].sharesTex == p)
                                    {
                                        o[k].sharesTex = n;
                                    }
                                }


                            }
                        }

                        // Resizes the output by the number of pieces minus the one slot p had: 3
                        // pieces make it 2 longer, and none makes it 1 shorter. Only the first n
                        // entries are copied; later slots fill as the loop goes on.
                        Polygon[] cn = new Polygon[np.Length + np2.Length - 1];
                        for (int i = 0; i < n; i++)
                        {
                            cn[i] = np[i];
                        }

                        for (int i = n; i < n + np2.Length; i++)
                        {
                            cn[i] = np2[i - n];
                            cn[i].InitialiseBody(ObjectHandler.world);
                        }

                        n += np2.Length;
                        np = cn;
                    }

                    // No piece survived: the burn texture's pixel count is subtracted from the
                    // shared total. The first polygon found sharing p's texture in the input, and
                    // the first in the output so far, each take over its textures, texture bounds
                    // and position.
                    if (np2.Length == 0)
                    {
                        if (o[p].burnTex != null)
                        {
                            int b = o[p].burnTex.Width * o[p].burnTex.Height;
                            ObjectHandler.pixels -= b;
                        }



                        for (int i = 0; i < o.Length; i++)
                        {
                            if (o[i].sharesTex == p)
                            {
                                o[i].alphaTex = o[p].alphaTex;
                                o[i].burnTex = o[p].burnTex;
                                o[i].grassTex = o[p].grassTex;

                                o[i].tLeft = o[p].tLeft;
                                o[i].tRight = o[p].tRight;
                                o[i].tTop = o[p].tTop;
                                o[i].tBottom = o[p].tBottom;

                                o[i].sharesTex = -1;
                                o[i].drawn = true;
                                o[i].pos = o[p].pos;
                                break;
                            }
                        }

                        for (int i = 0; i < np.Length; i++)
                        {
                            if (np[i] != null)
                            {
                                if (np[i].sharesTex == p)
                                {
                                    np[i].alphaTex = o[p].alphaTex;
                                    np[i].burnTex = o[p].burnTex;
                                    np[i].grassTex = o[p].grassTex;

                                    np[i].tLeft = o[p].tLeft;
                                    np[i].tRight = o[p].tRight;
                                    np[i].tTop = o[p].tTop;
                                    np[i].tBottom = o[p].tBottom;

                                    np[i].sharesTex = -1;
                                    np[i].drawn = true;
                                    np[i].pos = o[p].pos;
                                    break;
                                }
                            }
                        }
                    }


                }
                else
                {
                    // Polygons are copied unchanged, including a second AlteredPoly that waits for
                    // the next call.
                    np[n] = o[p];
                    n += 1;
                }

                // sharesTex holds array indices, so references to the old index p are rewritten to
                // p's new position n2 in the input and in the output so far. If an earlier polygon
                // vanished and p = 5 lands at n2 = 4, every sharesTex of 5 becomes 4.
                for (int i = 0; i < o.Length; i++)
                {
                    if (o[i].sharesTex == p)
                    {
                        o[i].sharesTex = n2;
                    }
                }

                for (int i = 0; i < n; i++)
                {
                    if (np[i].sharesTex == p)
                    {
                        np[i].sharesTex = n2;
                    }
                }
            }

            return np;
        }

        /// <summary>
        /// Carries out an ordinary blast, or hands off to NuclearExplosion. It backs the body out
        /// of what it hit and removes other bombs in range. It prepares cuts on destructable
        /// polygons and marks the blast on nearby textures. Finally it applies distance-scaled,
        /// shielded impulses to things and bombs.
        /// </summary>
        public Polygon[] Explode(Polygon[] o, Thing[] th, Bomb[] bo, float tm)
        {
            // One display unit back along the direction of travel, converted to simulation units;
            // used to step the body out of what it hit.
            Vector2 moveSpeed = -body.LinearVelocity;
            moveSpeed.Normalize();
            moveSpeed = FarseerPhysics.ConvertUnits.ToSimUnits(moveSpeed);

            int count = 0;
            // After hitting a polygon, the body backs out until it is outside every polygon,
            // stopping once more than size steps are taken in total. After hitting a circle, it
            // backs out of each thing except the launcher, and the same cap is checked only
            // between things.
            if (hitPoly)
            {
                for (int p = 0; p < o.Length; p++)
                {
                    while (o[p].Contains(FarseerPhysics.ConvertUnits.ToDisplayUnits(body.Position)))
                    {
                        body.Position += moveSpeed;
                        count++;
                        if (count > size)
                            break;
                    }

                    if (count > size)
                        break;
                }
            }
            else
            {
                for (int p = 0; p < th.Length; p++)
                {
                    if (p != Originator)
                    {
                        while (new Vector2(th[p].pos.X - ConvertUnits.ToDisplayUnits(body.Position.X), th[p].pos.Y - ConvertUnits.ToDisplayUnits(body.Position.Y)).LengthSquared() < th[p].radius * th[p].radius)
                        {
                            body.Position += moveSpeed;
                            count++;
                        }

                        if (count > size)
                            break;
                    }
                }
            }

            // pos follows the moved body, so the blast centres on the backed-out point.
            pos = FarseerPhysics.ConvertUnits.ToDisplayUnits(body.Position);

            polysChanged = 0;

            if (nuclear)
                return NuclearExplosion(o, th, bo);

            // Blast square with side twice the radius: radius 50 at (120.7, 80.2) gives (70, 30,
            // 100, 100).
            Rectangle rect = new Rectangle((int)(pos.X - explosionRadius), (int)(pos.Y - explosionRadius), (int)(explosionRadius * 2),(int)(explosionRadius * 2));

            ObjectHandler.flash = 4;

            // Other live bombs inside the radius are removed, flagged quiet and stopped; this bomb
            // already has remove set, so it is skipped.
            foreach (Bomb b in bo)
            {
                if (!b.remove)
                {
                    if ((b.pos - pos).Length() < explosionRadius)
                    {
                        b.remove = true;
                        b.quiet = true;
                        b.speed = Vector2.Zero;
                    }
                }
            }



            // Random texture rotation from 0.0 to 6.1 radians in steps of 0.1, just under a full
            // turn.
            float rotAngle = Game1.rnd.Next(62) / 10f;



                // np receives the compacted polygon list in original order. r counts the
                // survivors, and n2 is the new index of polygon p.
                Polygon[] np = new Polygon[o.Length];
                int r = 0;

                for (int p = 0; p < o.Length; p++)
                {

                    int n2 = r;

                    // Only destructable polygons whose bounds come within the radius are
                    // considered.
                    if (o[p].material.destructable && o[p].InBounds(pos, explosionRadius))
                    {
                        Polygon p1 = BlowUpPoly(o[p]);

                        if (p1 != null)
                        {
                            // Counted in polysChanged when the returned polygon carries an
                            // AlteredPoly.
                            if (p1.alteredPoly != null)
                            {
                                polysChanged += 1;
                            }

                            np[r] = p1;
                            r += 1;
                        }
                        else
                        {
                            // Destroyed polygon: its body is disposed and its burn pixels are
                            // subtracted from the shared total. Its textures pass to the first
                            // polygon sharing them in the input, and to the first in the output so
                            // far.
                            if (o[p].body != null)
                                o[p].body.Dispose();

                            if (o[p].burnTex != null)
                            {
                                int a = o[p].burnTex.Width * o[p].burnTex.Height;
                                ObjectHandler.pixels -= a;
                            }



                            for (int i = 0; i < o.Length; i++)
                            {
                                if (o[i].sharesTex == p)
                                {
                                    o[i].alphaTex = o[p].alphaTex;
                                    o[i].burnTex = o[p].burnTex;
                                    o[i].grassTex = o[p].grassTex;

                                    o[i].tLeft = o[p].tLeft;
                                    o[i].tRight = o[p].tRight;
                                    o[i].tTop = o[p].tTop;
                                    o[i].tBottom = o[p].tBottom;

                                    o[i].sharesTex = -1;
                                    o[i].drawn = true;
                                    o[i].pos = o[p].pos;
                                    break;
                                }
                            }

                            for (int i = 0; i < np.Length; i++)
                            {
                                if (np[i] != null)
                                {
                                    if (np[i].sharesTex == p)
                                    {
                                        np[i].alphaTex = o[p].alphaTex;
                                        np[i].burnTex = o[p].burnTex;
                                        np[i].grassTex = o[p].grassTex;

                                        np[i].tLeft = o[p].tLeft;
                                        np[i].tRight = o[p].tRight;
                                        np[i].tTop = o[p].tTop;
                                        np[i].tBottom = o[p].tBottom;

                                        np[i].sharesTex = -1;
                                        np[i].drawn = true;
                                        np[i].pos = o[p].pos;
                                        break;
                                    }
                                }
                            }
                        }


                    }
                    else
                    {
                        np[r] = o[p];
                        r += 1;
                    }

                    // sharesTex values that point at old index p are rewritten to its new index
                    // n2, in the input and in the output so far.
                    for (int i = 0; i < o.Length; i++)
                    {
                        if (o[i].sharesTex == p)
                        {
                            o[i].sharesTex = n2;
                        }
                    }

                    for (int i = 0; i < r; i++)
                    {
                        if (np[i].sharesTex == p)
                        {
                            np[i].sharesTex = n2;
                        }
                    }
                }


                // Survivors that own their texture and whose texture bounds reach within twice the
                // radius get ModifyTex with the blast square at the random rotation.
                Polygon[] newPolys = new Polygon[r];
                for (int i = 0; i < r; i++)
                {
                    newPolys[i] = np[i];

                    if (newPolys[i].InTexBounds(pos, explosionRadius * 2) && newPolys[i].sharesTex == -1)
                    {
                        newPolys[i].texRot = rotAngle;
                        newPolys[i].ModifyTex(rect, true);
                    }
                }
                



                // Things on screen, or within one screen height of the blast, are pushed. dist
                // runs from the bomb to the thing, so the impulse points away from the blast.
                for (int p = 0; p < th.Length; p++)
                {
                    Vector2 dist = FarseerPhysics.ConvertUnits.ToDisplayUnits(th[p].body.Position - body.Position);
                    float distsq = dist.LengthSquared();

                    if (th[p].onScreen > 0 || dist.LengthSquared() < Game1.scrH * Game1.scrH)
                    {
                        // A slow thing with onScreen 2 within its own size of the blast is
                        // released: gravity is turned back on and a credit is added.
                        if (th[p].sloooow && th[p].onScreen == 2 && dist.Length() < th[p].size)
                        {
                            th[p].sloooow = false;
                            th[p].body.IgnoreGravity = false;
                            ObjectHandler.numCredits++;
                        }

                        if (!th[p].sloooow)
                        {
                            // Same falloff as the nuclear blast: the ratio clamps to 1 within the
                            // radius plus the thing's radius, and the force falls with the ratio
                            // to the power 1.5.
                            float rat = Math.Max(dist.Length(), explosionRadius + th[p].radius);
                            rat /= explosionRadius + th[p].radius;
                            float st5 = explosionForce / (float)Math.Pow(rat, 1.5f);
                            Line st3 = new StraightLine(th[p].pos, pos);

                            float largestMass = 0;

                            // Shielding: largestMass is the heaviest material among the polygons,
                            // as they were before this blast, that have an edge crossing the line
                            // from the thing to the blast. Mass 1 halves the push and mass 2
                            // cancels it.
                            for (int i = 0; i < o.Length; i++)
                            {
                                if (o[i].material.mass > largestMass)
                                {
                                    for (int l = 0; l < o[i].lines.Length; l++)
                                    {
                                        if (st3.intersects(o[i].lines[l]))
                                        {
                                            largestMass = o[i].material.mass;
                                            break;
                                        }
                                    }
                                }
                            }

                            st5 *= 1 - largestMass / 2;

                            dist.Normalize();
                            Vector2 speed = dist * explosionRadius * st5;
                            // Index 0 is scaled by ObjectHandler.playerMass; half of the speed
                            // vector is applied as the impulse.
                            if (p == 0)
                                speed *= ObjectHandler.playerMass;

                            th[p].body.Awake = true;
                            th[p].body.ApplyLinearImpulse(speed / 2);

                            // Within twice its size of the blast, thing 0 changes mouth type. It
                            // plays a sound when playerNoiseTime has reached 50, then resets that
                            // counter. The sound is panned by screen position: left edge -1,
                            // centre 0, right edge 1.
                            if (p == 0 && distsq < th[p].size * th[p].size * 4)
                            {
                                float pan = ((th[p].pos.X - ObjectHandler.scroll.X) / Game1.scrW - 0.5f) * 2;
                                if (ObjectHandler.playerNoiseTime >= 50)
                                {
                                    Game1.audio.PlayAnimalSound(-1, pan);
                                    ObjectHandler.playerNoiseTime = 0;
                                }

                                th[p].face.mouthType = 10;
                            }
                            
                        }
                    }    
                }

                // Other bombs are pushed the same way, using half their diameter as radius. The
                // blasting bomb is skipped by equal position, and bombs with a timer of 900 or
                // more are not pushed.
                for (int i = 0; i < bo.Length; i++)
                {
                    if (bo[i].pos != pos && bo[i].flashTimer < 900)
                    {
                        Vector2 dist = FarseerPhysics.ConvertUnits.ToDisplayUnits(bo[i].body.Position - body.Position);

                        if (bo[i].onScreen > 0 || dist.LengthSquared() < Game1.scrH * Game1.scrH)
                        {
                            float rat = Math.Max(dist.Length(), explosionRadius + bo[i].size / 2);
                            rat /= explosionRadius + bo[i].size / 2;
                            float st5 = explosionForce / (float)Math.Pow(rat, 1.5f);
                            Line st3 = new StraightLine(bo[i].pos, pos);

                            float largestMass = 0;


                            for (int l = 0; l < o.Length; l++)
                            {
                                if (o[l].material.mass > largestMass)
                                {
                                    for (int k = 0; k < o[l].lines.Length; k++)
                                    {
                                        if (st3.intersects(o[l].lines[k]))
                                        {
                                            largestMass = o[l].material.mass;
                                            break;
                                        }
                                    }

                                }
                            }

                            st5 *= 1 - largestMass / 2;

                            
                            dist.Normalize();
                            Vector2 speed = dist * explosionRadius * st5;
                            bo[i].body.Awake = true;
                            bo[i].body.ApplyLinearImpulse(speed / 2);
                        }

                     
                    }
                }


            // Cut polygons still carry their AlteredPoly for Explode2 to finish.
            return newPolys;
        }
        
        /// <summary>
        /// Returns 0 when the bomb is wholly off screen, 1 when it overlaps an edge, and 2 when it
        /// is wholly inside. For a 20-unit bomb on an 800-wide screen, an X offset of 805 gives 1,
        /// since it is past 790 but not 810.
        /// </summary>
        public override int IsOnScreen()
        {
            Vector2 dist = pos - ObjectHandler.scroll;
            if (dist.X < -size / 2 || dist.Y < -size / 2 || dist.X > Game1.scrW + size / 2 || dist.Y > Game1.scrH + size / 2)
            {
                return 0;
            }
            else if (dist.X < size / 2 || dist.Y < size / 2 || dist.X > Game1.scrW - size / 2 || dist.Y > Game1.scrH - size / 2)
            {
                return 1;
            }
            else
            {
                return 2;
            }
        }

        /// <summary>
        /// Must run after pos, speed and material are set, since it reads all three.
        /// </summary>
        public override void InitialiseBody(World world)
        {
            Vector2 bpos = FarseerPhysics.ConvertUnits.ToSimUnits(pos);

            // Circle with the bomb's diameter converted to simulation units, at density 1.
            body = BodyFactory.CreateCircle(world, ConvertUnits.ToSimUnits((size) / 2), 1, bpos, null);

            body.BodyType = BodyType.Dynamic;
            body.Restitution = material.elasticity;
            body.Friction = material.friction;

            // The handler arms the bomb on first contact.
            body.OnCollision += Body_OnCollision;

            // The constructor's speed, converted from display units, is applied once as an
            // impulse.
            body.ApplyLinearImpulse(ConvertUnits.ToSimUnits(speed));
        }

        /// <summary>
        /// Returning false from a Farseer collision handler cancels that contact.
        /// </summary>
        bool Body_OnCollision(Fixture fixtureA, Fixture fixtureB, FarseerPhysics.Dynamics.Contacts.Contact contact)
        {
            // Pairs set to ignore each other never arm the bomb.
            if (contact.FixtureB.IsFixtureIgnored(fixtureA))
            {
                return false;
            }

            if (contact.FixtureA.IsFixtureIgnored(fixtureB))
            {
                return false;
            }

            // Only a bomb with a timer of -1 arms here. The timer becomes 9999 so ClassUpdate
            // triggers Collision when the shared flag allows, and the contact is cancelled so the
            // bomb does not bounce. Flashing or already armed bombs collide normally.
            if (flashTimer < 0)
            {
                flashTimer = 9999;
                // Circle against circle makes Explode back out of things; any other shape pair
                // makes it back out of polygons.
                if (contact.FixtureA.Shape.ShapeType == FarseerPhysics.Collision.Shapes.ShapeType.Circle && contact.FixtureB.Shape.ShapeType == FarseerPhysics.Collision.Shapes.ShapeType.Circle)
                {
                    hitPoly = false;
                }
                else
                {
                    hitPoly = true;
                }

                return false;
            }
            else
            {
                return true;
            }
        }

        /// <summary>
        /// Drops Z, which holds the edge index in crossing arrays.
        /// </summary>
        Vector2 v3tov2(Vector3 v3)
        {
            return new Vector2(v3.X, v3.Y);
        }


        /// <summary>
        /// Crossings of the blast circle with l's infinite line: the perpendicular foot from pos
        /// plus or minus the half chord sqrt(R² − d²) along the line. Radius 5 at distance 3 gives
        /// a half chord of 4. Slot 0 is filled only when l's start is outside the circle and slot 1
        /// only when its end is; otherwise a slot stays at (-1, -1).
        /// </summary>
        Vector2[] FindIntersections(Line l)
        {
            Vector2[] test = new Vector2[2];
            test[0] = new Vector2(-1, -1);
            test[1] = new Vector2(-1, -1);

            Vector2 dist = distanceFromLineHypothetical(l);

            float dist2 = (float)Math.Sqrt(explosionRadius * explosionRadius - dist.Length() * dist.Length());

            Vector2 dist3 = l.end - l.start;
            dist3.Normalize();
            dist3 *= dist2;

            Vector2 dist4 = l.start - pos;
            if (dist4.Length() > explosionRadius)
            {
                test[0] = pos + dist - dist3;
            }


            if ((l.end - pos).Length() > explosionRadius)
            {
                test[1] = pos + dist + dist3;
            }

            return test;
        }

        /// <summary>
        /// Same construction using the segment-clamped distance, always filling both points.
        /// </summary>
        Vector2[] FindIntersection(Line l)
        {
            Vector2[] test = new Vector2[2];

            Vector2 dist = distanceFromLine(l);

            float dist2 = (float)Math.Sqrt(explosionRadius * explosionRadius - dist.Length() * dist.Length());

            Vector2 dist3 = l.end - l.start;
            dist3.Normalize();
            dist3 *= dist2;

            test[0] = pos + dist - dist3;
            test[1] = pos + dist + dist3;

            return test;
        }

        /// <summary>
        /// Vector from pos to the foot of the perpendicular on l's infinite line. A probe segment
        /// from pos against l's normal is intersected with l, and the probe direction is scaled by
        /// the returned value.
        /// </summary>
        Vector2 distanceFromLineHypothetical(Line l)
        {
            Vector2 to = pos - l.normal();
            Line l1 = new StraightLine(pos, to);

            var p1 = l1.intersectPoint(l);
            var p2 = l.intersectPoint(l1);

            Vector2 dist = (to - pos) * p2;

            return dist;
        }

        /// <summary>
        /// Clamped to the segment: a parameter below 0 gives the vector to l's start, above 1 the
        /// vector to l's end, and otherwise the scaled probe as in distanceFromLineHypothetical.
        /// </summary>
        Vector2 distanceFromLine(Line l)
        {
            Vector2 to = pos - l.normal();
            Line l1 = new StraightLine(pos, to);


            float val = l1.intersectPoint(l);
            if (val < 0)
            {
                return l.start - pos;
            }
            else if (val > 1)
            {
                return l.end - pos;
            }

            var p2 = l.intersectPoint(l1);

            

            Vector2 dist3 = (to - pos) * p2;

            return dist3;
        }
    }
}
