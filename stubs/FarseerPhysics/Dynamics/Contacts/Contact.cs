// A small replacement written for Explodimals, standing in for the Farseer Physics Engine API
// (not Farseer's code): a contact between two bodies and the per-body lists of contacts.

using Microsoft.Xna.Framework;
using FarseerPhysics.Common;

namespace FarseerPhysics.Dynamics.Contacts
{
    public class ContactEdge
    {
        internal Contact contact;
        internal Body other;
        internal ContactEdge prev;
        internal ContactEdge next;

        internal ContactEdge()
        {
        }

        public Contact Contact
        {
            get { return contact; }
        }

        public ContactEdge Next
        {
            get { return next; }
        }
    }

    public class Contact
    {
        // One touching point: its normal points from body A to body B; separation < 0 is overlap.
        internal sealed class ContactPoint
        {
            internal int Key;
            internal Vector2 Normal;
            internal Vector2 Point;
            internal float Separation;
            internal float NormalImpulse;
            internal float TangentImpulse;

            // Solver scratch.
            internal Vector2 RA;
            internal Vector2 RB;
            internal float NormalMass;
            internal float TangentMass;
            internal float TargetVelocity;
        }

        internal Body bodyA;
        internal Body bodyB;
        internal int child;
        internal ContactEdge edgeA = new ContactEdge();
        internal ContactEdge edgeB = new ContactEdge();
        internal ContactPoint[] points = new ContactPoint[0];
        internal int pointCount;
        internal bool alive;
        internal bool started;
        internal bool vetoed;
        internal int vetoStep;
        internal int seenStamp;

        internal Contact(Body a, Body b, int child)
        {
            bodyA = a;
            bodyB = b;
            this.child = child;
            edgeA.contact = this;
            edgeA.other = b;
            edgeB.contact = this;
            edgeB.other = a;
        }

        public Fixture FixtureA
        {
            get { return bodyA.fixture; }
        }

        public Fixture FixtureB
        {
            get { return bodyB.fixture; }
        }

        public bool IsTouching
        {
            get { return alive && started && !vetoed && pointCount > 0; }
        }

        // The normal (from fixture A to fixture B) and point of the deepest contact point.
        public void GetWorldManifold(out Vector2 normal, out FixedArray2<Vector2> worldPoints)
        {
            worldPoints = new FixedArray2<Vector2>();
            normal = Vector2.Zero;
            if (pointCount == 0)
            {
                return;
            }
            int deepest = 0;
            for (int i = 1; i < pointCount; i++)
            {
                if (points[i].Separation < points[deepest].Separation)
                {
                    deepest = i;
                }
            }
            normal = points[deepest].Normal;
            worldPoints.Value0 = points[deepest].Point;
            worldPoints.Value1 = pointCount > 1 ? points[deepest == 0 ? 1 : 0].Point : points[deepest].Point;
        }
    }
}
