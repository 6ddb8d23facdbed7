// A small replacement written for Explodimals, standing in for the Farseer Physics Engine API
// (not Farseer's code): the physics world. Each Step is cut into sub-steps short enough that no
// circle moves more than a fifth of its radius in one, so fast circles cannot pass through thin
// terrain. Each sub-step: find contacts (begin events fire for new ones), apply gravity, forces
// and torque, solve the contacts with impulses (restitution, friction at the contact point),
// move the circles, then push apart what still overlaps.

using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using FarseerPhysics.Collision;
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
        private readonly List<Body> circles = new List<Body>();
        private readonly List<Body> outlines = new List<Body>();
        private readonly List<Body> movers = new List<Body>();
        private readonly List<Contact> solving = new List<Contact>();
        private readonly HashSet<Body> active = new HashSet<Body>();
        private int nextId;
        private int stepCount;
        private int stamp;

        public World(Vector2 gravity)
        {
            this.gravity = gravity;
        }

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
            foreach (Body body in bodies.ToArray())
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
                body.linearVelocity += acceleration * h;
                body.angularVelocity += body.torque * body.invInertia * h;
            }

            SolveVelocities(h);

            foreach (Body body in movers)
            {
                if (!body.disposed)
                {
                    body.InternalPosition += body.linearVelocity * h;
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
            active.Clear();
            foreach (Body body in bodies)
            {
                body.detectPosition = body.InternalPosition;
                if (body.IsCircle)
                {
                    circles.Add(body);
                    if (body.IsMover && body.awake)
                    {
                        active.Add(body);
                    }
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
                    if (!active.Contains(p) && !active.Contains(q))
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
                if (!active.Contains(circle))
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
                    if (outline.fixture.Shape.ShapeType == Collision.Shapes.ShapeType.Loop)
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
                bool checkedPair = active.Contains(contact.bodyA) || active.Contains(contact.bodyB);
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
                    if (active.Contains(contact.bodyA) && contact.bodyB.IsMover)
                    {
                        contact.bodyB.awake = true;
                    }
                    if (active.Contains(contact.bodyB) && contact.bodyA.IsMover)
                    {
                        contact.bodyA.awake = true;
                    }
                }
            }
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

            Contact.ContactPoint[] old = contact.points;
            int oldCount = contact.pointCount;
            Contact.ContactPoint[] points = new Contact.ContactPoint[hits.Count];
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
            contact.points = points;
            contact.pointCount = points.Length;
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

        private void SolveVelocities(float h)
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

                    float vn = Vector2.Dot(RelativeVelocity(a, b, p), n);
                    if (vn < -BounceThreshold && (p.Separation <= 0 || p.Separation + vn * h < 0))
                    {
                        p.TargetVelocity = -restitution * vn;
                    }
                    else if (p.Separation > 0)
                    {
                        p.TargetVelocity = -p.Separation / h;
                    }
                    else
                    {
                        p.TargetVelocity = 0;
                    }

                    // Start from last sub-step's impulses.
                    Apply(a, b, p, n * p.NormalImpulse + t * p.TangentImpulse);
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
