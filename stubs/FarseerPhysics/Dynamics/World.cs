// A small replacement written for Explodimals, standing in for the Farseer Physics Engine API
// (not Farseer's code): the physics world. Each Step is cut into sub-steps short enough that no
// circle moves more than a fifth of its radius in one, so fast circles cannot pass through thin
// terrain. Each sub-step: find contacts (begin events fire for new ones), apply gravity, forces
// and torque, solve the contacts with impulses (restitution, friction at the contact point;
// impulses carried over between sub-steps), move the circles, then push apart what still overlaps.

using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using FarseerPhysics.Collision;
using FarseerPhysics.Collision.Shapes;
using FarseerPhysics.Dynamics.Contacts;

namespace FarseerPhysics.Dynamics
{
    public class World
    {
        // A contact begins when the shapes overlap and lasts while they are closer than this (metres).
        private const float Skin = 0.02f;

        // Overlap left alone by the position correction, so resting contacts stay in touch.
        private const float Slop = 0.005f;

        // Part of the remaining overlap removed per sub-step, and the most removed at once.
        private const float Correction = 0.3f;
        private const float MaxCorrection = 0.2f;

        // Points separating faster than this are left to separate by themselves (m/s).
        private const float SeparatingSpeed = 0.05f;

        // Approach speeds below this do not bounce (m/s).
        private const float BounceThreshold = 0.5f;

        // Sub-step limits: longest sub-step, share of a radius a circle may travel, most sub-steps a Step.
        private const float MaxSubStep = 1f / 60f;
        private const float TravelPerRadius = 0.2f;
        private const int MaxSubSteps = 512;

        private readonly Vector2 gravity;
        private readonly List<Body> bodies = new List<Body>();
        private readonly List<Contact> contacts = new List<Contact>();
        private readonly Dictionary<(int, int, int), Contact> contactsByKey = new Dictionary<(int, int, int), Contact>();
        private readonly List<Contact> beginning = new List<Contact>();
        private readonly List<Narrowphase.Hit> hits = new List<Narrowphase.Hit>();
        private Contact.ContactPoint[] pointScratch = new Contact.ContactPoint[4];
        private readonly List<Body> circles = new List<Body>();
        private readonly List<Body> outlines = new List<Body>();
        private readonly List<Body> movers = new List<Body>();
        private readonly List<Contact> solving = new List<Contact>();
        private int nextId;
        private int stepCount;
        private int stamp;

        public World(Vector2 gravity)
        {
            this.gravity = gravity;
        }

        /// <summary>
        /// Gravity is fixed when the world is made in this stub. Farseer's world exposes gravity as
        /// a value that can be changed between steps.
        /// </summary>
        public Vector2 Gravity
        {
            get { return gravity; }
        }

        public void Step(float dt)
        {
            if (dt > 0 && !float.IsInfinity(dt))
            {
                stepCount++;
                float remaining = dt;
                for (int done = 0; remaining > 0 && done < MaxSubSteps; done++)
                {
                    float h = ChooseSubStep(remaining, MaxSubSteps - done);
                    SubStep(h);
                    remaining -= h;
                }
            }
            foreach (Body body in bodies)
            {
                body.force = Vector2.Zero;
                body.torque = 0;
            }
        }

        internal int AddBody(Body body)
        {
            bodies.Add(body);
            return nextId++;
        }

        internal void RemoveBody(Body body)
        {
            while (body.contactList != null)
            {
                DestroyContact(body.contactList.contact);
            }
            bodies.Remove(body);
        }

        internal void DestroyContactsBetween(Body a, Body b)
        {
            ContactEdge edge = a.contactList;
            while (edge != null)
            {
                ContactEdge next = edge.next;
                if (edge.other == b)
                {
                    DestroyContact(edge.contact);
                }
                edge = next;
            }
        }

        // As long as possible while no awake circle travels more than its share of a radius;
        // never so short that the Step would need more than the sub-steps left.
        private float ChooseSubStep(float remaining, int stepsLeft)
        {
            float h = Math.Min(remaining, MaxSubStep);
            foreach (Body body in bodies)
            {
                if (!body.IsMover || !body.awake)
                {
                    continue;
                }
                float speed = body.linearVelocity.Length();
                float limit = TravelPerRadius * body.Radius;
                if (speed * h > limit && limit > 0)
                {
                    h = limit / speed;
                }
            }
            h = Math.Max(h, remaining / stepsLeft);
            if (remaining - h < h * 0.05f || stepsLeft == 1)
            {
                h = remaining;
            }
            return h;
        }

        private void SubStep(float h)
        {
            FindContacts();
            FireBeginEvents();

            movers.Clear();
            foreach (Body body in bodies)
            {
                body.constrained = false;
                if (body.IsMover && body.awake)
                {
                    movers.Add(body);
                }
            }

            foreach (Body body in movers)
            {
                Vector2 acceleration = body.force * body.invMass;
                if (!body.IgnoreGravity)
                {
                    acceleration += gravity;
                }
                body.acceleration = acceleration;
            }

            // Bounces are sized from the approach speed before this sub-step's gravity, so they add no energy.
            PrepareContacts(h);

            foreach (Body body in movers)
            {
                body.linearVelocity += body.acceleration * h;
                body.angularVelocity += body.torque * body.invInertia * h;
            }

            SolveVelocities(h);

            foreach (Body body in movers)
            {
                if (!body.disposed)
                {
                    // A body in free flight follows its exact parabola, whatever the sub-step lengths.
                    Vector2 velocity = body.linearVelocity;
                    if (!body.constrained)
                    {
                        velocity -= body.acceleration * (h / 2);
                    }
                    body.InternalPosition += velocity * h;
                    body.InternalRotation += body.angularVelocity * h;
                }
            }

            SolvePositions();
        }

        private void FindContacts()
        {
            stamp++;
            circles.Clear();
            outlines.Clear();
            foreach (Body body in bodies)
            {
                body.detectPosition = body.InternalPosition;
                body.detectActive = body.IsMover && body.awake;
                if (body.IsCircle)
                {
                    circles.Add(body);
                }
                else
                {
                    body.UpdateEdges();
                    outlines.Add(body);
                }
            }

            // Circles against circles, swept along x.
            circles.Sort((p, q) => (p.InternalPosition.X - p.Radius).CompareTo(q.InternalPosition.X - q.Radius));
            for (int i = 0; i < circles.Count; i++)
            {
                Body p = circles[i];
                float right = p.InternalPosition.X + p.Radius + Skin;
                for (int j = i + 1; j < circles.Count; j++)
                {
                    Body q = circles[j];
                    if (q.InternalPosition.X - q.Radius > right)
                    {
                        break;
                    }
                    if (!p.detectActive && !q.detectActive)
                    {
                        continue;
                    }
                    if (p.IsIgnoring(q))
                    {
                        continue;
                    }
                    Body a = p.id < q.id ? p : q;
                    Body b = p.id < q.id ? q : p;
                    Narrowphase.Hit hit;
                    hits.Clear();
                    if (Narrowphase.CircleCircle(a.InternalPosition, a.Radius, b.InternalPosition, b.Radius, Skin, out hit))
                    {
                        hits.Add(hit);
                    }
                    UpdateContact(a, b, 0);
                }
            }

            // Awake circles against terrain and borders; these are always fixture A.
            foreach (Body circle in circles)
            {
                // In this stub only awake dynamic circles are tested against polygons and loops,
                // and outlines are never tested against each other, so two polygon bodies never
                // collide. Farseer collides dynamic polygons with other shapes.
                if (!circle.detectActive)
                {
                    continue;
                }
                Vector2 c = circle.InternalPosition;
                float reach = circle.Radius + Skin;
                foreach (Body outline in outlines)
                {
                    if (outline.edgeA == null || outline.edgeA.Length == 0 || circle.IsIgnoring(outline))
                    {
                        continue;
                    }
                    if (c.X + reach < outline.boundsMin.X || c.X - reach > outline.boundsMax.X
                        || c.Y + reach < outline.boundsMin.Y || c.Y - reach > outline.boundsMax.Y)
                    {
                        continue;
                    }
                    if (outline.fixture.Shape.ShapeType == ShapeType.Loop)
                    {
                        for (int i = 0; i < outline.edgeA.Length; i++)
                        {
                            Narrowphase.Hit hit;
                            hits.Clear();
                            if (Narrowphase.CircleEdge(c, circle.Radius, Skin, outline.edgeA[i], outline.edgeB[i], outline.edgeNormal[i], out hit))
                            {
                                hits.Add(hit);
                            }
                            UpdateContact(outline, circle, i);
                        }
                    }
                    else
                    {
                        hits.Clear();
                        Narrowphase.CircleOutline(c, circle.Radius, Skin, outline.edgeA, outline.edgeB, outline.edgeNormal, hits);
                        UpdateContact(outline, circle, 0);
                    }
                }
            }

            // Contacts not seen again have ended, unless neither body was checked (sleeping bodies keep theirs).
            for (int i = 0; i < contacts.Count; i++)
            {
                Contact contact = contacts[i];
                if (!contact.alive || contact.seenStamp == stamp)
                {
                    continue;
                }
                bool checkedPair = contact.bodyA.detectActive || contact.bodyB.detectActive;
                bool canMove = contact.bodyA.IsMover || contact.bodyB.IsMover;
                if (checkedPair || !canMove)
                {
                    DestroyContact(contact);
                }
            }
            contacts.RemoveAll(c => !c.alive);

            // A moving body touching a sleeping one wakes it.
            foreach (Contact contact in contacts)
            {
                if (contact.seenStamp == stamp)
                {
                    if (IsMoving(contact.bodyA) && contact.bodyB.IsMover)
                    {
                        contact.bodyB.awake = true;
                    }
                    if (IsMoving(contact.bodyB) && contact.bodyA.IsMover)
                    {
                        contact.bodyA.awake = true;
                    }
                }
            }
        }

        private bool IsMoving(Body body)
        {
            return body.detectActive && (body.linearVelocity.LengthSquared() > 1e-4f || Math.Abs(body.angularVelocity) > 1e-2f);
        }

        // Brings the contact of this pair up to date with the hits just found.
        private void UpdateContact(Body a, Body b, int child)
        {
            float deepest = float.MaxValue;
            foreach (Narrowphase.Hit hit in hits)
            {
                deepest = Math.Min(deepest, hit.Separation);
            }
            Contact contact;
            bool exists = contactsByKey.TryGetValue((a.id, b.id, child), out contact);
            if (hits.Count == 0 || !(deepest <= Skin))
            {
                return;
            }
            if (!exists)
            {
                if (deepest > 0)
                {
                    return;
                }
                contact = new Contact(a, b, child);
                contact.alive = true;
                contactsByKey[(a.id, b.id, child)] = contact;
                contacts.Add(contact);
                Link(a, contact.edgeA);
                Link(b, contact.edgeB);
                beginning.Add(contact);
            }
            contact.seenStamp = stamp;

            // Points keep their impulses (for the next sub-step's warm start) by feature key.
            Contact.ContactPoint[] old = contact.points;
            int oldCount = contact.pointCount;
            Contact.ContactPoint[] points = pointScratch.Length >= hits.Count ? pointScratch : new Contact.ContactPoint[hits.Count];
            for (int i = 0; i < hits.Count; i++)
            {
                Narrowphase.Hit hit = hits[i];
                Contact.ContactPoint point = null;
                for (int k = 0; k < oldCount; k++)
                {
                    if (old[k] != null && old[k].Key == hit.Key)
                    {
                        point = old[k];
                        old[k] = null;
                        break;
                    }
                }
                if (point == null)
                {
                    point = new Contact.ContactPoint();
                    point.Key = hit.Key;
                }
                point.Normal = hit.Normal;
                point.Point = hit.Point;
                point.Separation = hit.Separation;
                points[i] = point;
            }
            if (old.Length < hits.Count)
            {
                old = new Contact.ContactPoint[hits.Count];
            }
            for (int i = 0; i < hits.Count; i++)
            {
                old[i] = points[i];
                points[i] = null;
            }
            for (int i = hits.Count; i < old.Length; i++)
            {
                old[i] = null;
            }
            if (points != pointScratch)
            {
                pointScratch = points;
            }
            contact.points = old;
            contact.pointCount = hits.Count;
        }

        private void FireBeginEvents()
        {
            foreach (Contact contact in contacts)
            {
                if (contact.alive && contact.vetoed && contact.vetoStep != stepCount && !beginning.Contains(contact))
                {
                    beginning.Add(contact);
                }
            }
            if (beginning.Count == 0)
            {
                return;
            }
            Contact[] pending = beginning.ToArray();
            beginning.Clear();
            foreach (Contact contact in pending)
            {
                if (!contact.alive)
                {
                    continue;
                }
                contact.started = true;
                contact.vetoed = false;
                Body a = contact.bodyA;
                Body b = contact.bodyB;
                bool accepted = Ask(a.CollisionHandlers, a.fixture, b.fixture, contact);
                if (contact.alive)
                {
                    accepted &= Ask(b.CollisionHandlers, b.fixture, a.fixture, contact);
                }
                if (!accepted)
                {
                    contact.vetoed = true;
                    contact.vetoStep = stepCount;
                }
            }
            contacts.RemoveAll(c => !c.alive);
        }

        // Runs every handler; false if any of them refused the collision.
        private static bool Ask(OnCollisionEventHandler handlers, Fixture own, Fixture other, Contact contact)
        {
            if (handlers == null)
            {
                return true;
            }
            bool accepted = true;
            foreach (Delegate handler in handlers.GetInvocationList())
            {
                if (!contact.alive)
                {
                    break;
                }
                if (!((OnCollisionEventHandler)handler)(own, other, contact))
                {
                    accepted = false;
                }
            }
            return accepted;
        }

        private void PrepareContacts(float h)
        {
            solving.Clear();
            foreach (Contact contact in contacts)
            {
                if (!contact.IsTouching)
                {
                    continue;
                }
                Body a = contact.bodyA;
                Body b = contact.bodyB;
                float invMassA = a.SolverInvMass;
                float invMassB = b.SolverInvMass;
                if (invMassA == 0 && invMassB == 0)
                {
                    continue;
                }
                float invInertiaA = a.SolverInvInertia;
                float invInertiaB = b.SolverInvInertia;
                float restitution = Math.Max(a.Restitution, b.Restitution);
                solving.Add(contact);
                a.constrained = true;
                b.constrained = true;
                for (int i = 0; i < contact.pointCount; i++)
                {
                    Contact.ContactPoint p = contact.points[i];
                    Vector2 n = p.Normal;
                    Vector2 t = new Vector2(-n.Y, n.X);
                    p.RA = a.IsCircle ? n * a.Radius : p.Point - a.InternalPosition;
                    p.RB = b.IsCircle ? -n * b.Radius : p.Point - b.InternalPosition;
                    float rnA = Cross(p.RA, n);
                    float rnB = Cross(p.RB, n);
                    float rtA = Cross(p.RA, t);
                    float rtB = Cross(p.RB, t);
                    float k = invMassA + invMassB + invInertiaA * rnA * rnA + invInertiaB * rnB * rnB;
                    p.NormalMass = k > 0 ? 1f / k : 0;
                    k = invMassA + invMassB + invInertiaA * rtA * rtA + invInertiaB * rtB * rtB;
                    p.TangentMass = k > 0 ? 1f / k : 0;

                    // Bounce only on arrival: a point that was already pushing last sub-step is resting.
                    float vn = Vector2.Dot(RelativeVelocity(a, b, p), n);
                    if (vn < -BounceThreshold && p.NormalImpulse == 0 && (p.Separation <= 0 || p.Separation + vn * h < 0))
                    {
                        // Reflected, then slowed by what pulls them together for the rest of the sub-step.
                        Vector2 pull = (invMassB > 0 ? b.acceleration : Vector2.Zero) - (invMassA > 0 ? a.acceleration : Vector2.Zero);
                        p.TargetVelocity = Math.Max(0, -restitution * vn + Vector2.Dot(pull, n) * h);
                    }
                    else if (p.Separation > 0)
                    {
                        p.TargetVelocity = -p.Separation / h;
                    }
                    else
                    {
                        p.TargetVelocity = 0;
                    }
                }
            }
        }

        private void SolveVelocities(float h)
        {
            // Start from last sub-step's impulses.
            foreach (Contact contact in solving)
            {
                for (int i = 0; i < contact.pointCount; i++)
                {
                    Contact.ContactPoint p = contact.points[i];
                    Vector2 n = p.Normal;
                    Vector2 t = new Vector2(-n.Y, n.X);
                    Apply(contact.bodyA, contact.bodyB, p, n * p.NormalImpulse + t * p.TangentImpulse);
                }
            }

            int iterations = Math.Max(1, Settings.VelocityIterations);
            for (int iteration = 0; iteration < iterations; iteration++)
            {
                foreach (Contact contact in solving)
                {
                    Body a = contact.bodyA;
                    Body b = contact.bodyB;
                    float friction = (float)Math.Sqrt(Math.Max(0, a.Friction * b.Friction));
                    for (int i = 0; i < contact.pointCount; i++)
                    {
                        Contact.ContactPoint p = contact.points[i];
                        Vector2 n = p.Normal;
                        Vector2 t = new Vector2(-n.Y, n.X);

                        float vt = Vector2.Dot(RelativeVelocity(a, b, p), t);
                        float maxFriction = friction * p.NormalImpulse;
                        float tangentImpulse = MathHelper.Clamp(p.TangentImpulse - vt * p.TangentMass, -maxFriction, maxFriction);
                        Apply(a, b, p, t * (tangentImpulse - p.TangentImpulse));
                        p.TangentImpulse = tangentImpulse;

                        float vn = Vector2.Dot(RelativeVelocity(a, b, p), n);
                        float normalImpulse = Math.Max(0, p.NormalImpulse - (vn - p.TargetVelocity) * p.NormalMass);
                        Apply(a, b, p, n * (normalImpulse - p.NormalImpulse));
                        p.NormalImpulse = normalImpulse;
                    }
                }
            }
        }

        // Velocity of B's contact point relative to A's.
        private static Vector2 RelativeVelocity(Body a, Body b, Contact.ContactPoint p)
        {
            Vector2 va = Vector2.Zero;
            Vector2 vb = Vector2.Zero;
            if (a.IsMover)
            {
                va = a.linearVelocity + CrossScalar(a.angularVelocity, p.RA);
            }
            if (b.IsMover)
            {
                vb = b.linearVelocity + CrossScalar(b.angularVelocity, p.RB);
            }
            return vb - va;
        }

        // The impulse pushes B and pulls A.
        private static void Apply(Body a, Body b, Contact.ContactPoint p, Vector2 impulse)
        {
            float invMassA = a.SolverInvMass;
            float invMassB = b.SolverInvMass;
            if (invMassA > 0)
            {
                a.linearVelocity -= impulse * invMassA;
                a.angularVelocity -= a.SolverInvInertia * Cross(p.RA, impulse);
            }
            if (invMassB > 0)
            {
                b.linearVelocity += impulse * invMassB;
                b.angularVelocity += b.SolverInvInertia * Cross(p.RB, impulse);
            }
        }

        private void SolvePositions()
        {
            int iterations = Math.Max(1, Settings.PositionIterations);
            for (int iteration = 0; iteration < iterations; iteration++)
            {
                foreach (Contact contact in solving)
                {
                    if (!contact.IsTouching)
                    {
                        continue;
                    }
                    Body a = contact.bodyA;
                    Body b = contact.bodyB;
                    float invMassA = a.SolverInvMass;
                    float invMassB = b.SolverInvMass;
                    float total = invMassA + invMassB;
                    if (total <= 0)
                    {
                        continue;
                    }
                    for (int i = 0; i < contact.pointCount; i++)
                    {
                        Contact.ContactPoint p = contact.points[i];
                        if (Vector2.Dot(RelativeVelocity(a, b, p), p.Normal) > SeparatingSpeed)
                        {
                            // Already moving apart (a bounce): pushing it out as well would add energy.
                            continue;
                        }
                        Vector2 movedA = a.InternalPosition - a.detectPosition;
                        Vector2 movedB = b.InternalPosition - b.detectPosition;
                        float separation = p.Separation + Vector2.Dot(movedB - movedA, p.Normal);
                        float error = MathHelper.Clamp(Correction * (separation + Slop), -MaxCorrection, 0);
                        if (error < 0)
                        {
                            Vector2 push = p.Normal * (-error / total);
                            a.InternalPosition -= push * invMassA;
                            b.InternalPosition += push * invMassB;
                        }
                    }
                }
            }
        }

        private static float Cross(Vector2 u, Vector2 v)
        {
            return u.X * v.Y - u.Y * v.X;
        }

        private static Vector2 CrossScalar(float w, Vector2 r)
        {
            return new Vector2(-w * r.Y, w * r.X);
        }

        private static void Link(Body body, ContactEdge edge)
        {
            edge.prev = null;
            edge.next = body.contactList;
            if (body.contactList != null)
            {
                body.contactList.prev = edge;
            }
            body.contactList = edge;
        }

        private static void Unlink(Body body, ContactEdge edge)
        {
            if (edge.prev != null)
            {
                edge.prev.next = edge.next;
            }
            else if (body.contactList == edge)
            {
                body.contactList = edge.next;
            }
            if (edge.next != null)
            {
                edge.next.prev = edge.prev;
            }
            edge.prev = null;
            edge.next = null;
        }

        private void DestroyContact(Contact contact)
        {
            if (!contact.alive)
            {
                return;
            }
            contact.alive = false;
            contactsByKey.Remove((contact.bodyA.id, contact.bodyB.id, contact.child));
            Unlink(contact.bodyA, contact.edgeA);
            Unlink(contact.bodyB, contact.edgeB);
        }
    }
}
