// A small replacement written for Explodimals, standing in for the Farseer Physics Engine API
// (not Farseer's code): a rigid body with one fixture. Only dynamic circles move.

using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using FarseerPhysics.Collision.Shapes;
using FarseerPhysics.Dynamics.Contacts;

namespace FarseerPhysics.Dynamics
{
    public class Body
    {
        internal World world;
        internal readonly int id;
        internal bool disposed;
        internal Fixture fixture;
        internal ContactEdge contactList;

        private Vector2 position;
        private float rotation;
        internal Vector2 linearVelocity;
        internal float angularVelocity;
        private float restitution;
        private float friction = 0.2f;
        private float mass;
        internal float invMass;
        internal float invInertia;
        private BodyType bodyType = BodyType.Static;
        private bool ignoreGravity;
        internal bool awake = true;
        internal Vector2 force;
        internal float torque;
        private HashSet<Body> ignored;

        // Position, and whether it was an awake moving body, when contacts were last found.
        internal Vector2 detectPosition;
        internal bool detectActive;

        // This sub-step's acceleration from gravity and force, and whether a contact is acting on the body.
        internal Vector2 acceleration;
        internal bool constrained;

        // World-space edges of a polygon or loop, rebuilt when the pose changes.
        internal Vector2[] edgeA;
        internal Vector2[] edgeB;
        internal Vector2[] edgeNormal;
        internal Vector2 boundsMin;
        internal Vector2 boundsMax;
        private bool edgesDirty = true;

        public event OnCollisionEventHandler OnCollision;

        internal Body(World world, Shape shape, float density, Vector2 position)
        {
            this.world = world;
            this.position = position;
            fixture = new Fixture(this, shape);
            id = world != null ? world.AddBody(this) : -1;
            mass = density * shape.Area;
            if (shape.ShapeType == ShapeType.Circle && mass > 0)
            {
                // Rotational inertia of a solid disc, fixed by the density (setting Mass leaves it alone).
                invInertia = 1f / (0.5f * mass * shape.Radius * shape.Radius);
            }
            UpdateInverseMass();
        }

        internal bool IsCircle
        {
            get { return fixture.Shape.ShapeType == ShapeType.Circle; }
        }

        // True for a body the solver moves: a dynamic circle still in its world.
        internal bool IsMover
        {
            get { return !disposed && bodyType == BodyType.Dynamic && IsCircle; }
        }

        internal float Radius
        {
            get { return fixture.Shape.Radius; }
        }

        internal OnCollisionEventHandler CollisionHandlers
        {
            get { return OnCollision; }
        }

        public Vector2 Position
        {
            get { return position; }
            set
            {
                position = value;
                edgesDirty = true;
            }
        }

        public float Rotation
        {
            get { return rotation; }
            set
            {
                rotation = value;
                edgesDirty = true;
            }
        }

        internal Vector2 InternalPosition
        {
            get { return position; }
            set { position = value; }
        }

        internal float InternalRotation
        {
            get { return rotation; }
            set { rotation = value; }
        }

        public Vector2 LinearVelocity
        {
            get { return linearVelocity; }
            set
            {
                if (bodyType != BodyType.Dynamic)
                {
                    return;
                }
                linearVelocity = value;
                if (value != Vector2.Zero)
                {
                    awake = true;
                }
            }
        }

        public float AngularVelocity
        {
            get { return angularVelocity; }
            set
            {
                if (bodyType != BodyType.Dynamic)
                {
                    return;
                }
                angularVelocity = value;
                if (value != 0)
                {
                    awake = true;
                }
            }
        }

        public float Restitution
        {
            get { return restitution; }
            set { restitution = value; }
        }

        public float Friction
        {
            get { return friction; }
            set { friction = value; }
        }

        // Linear mass only; the rotational inertia stays what the density gave.
        public float Mass
        {
            get { return mass; }
            set
            {
                mass = value;
                UpdateInverseMass();
            }
        }

        public BodyType BodyType
        {
            get { return bodyType; }
            set
            {
                bodyType = value;
                if (bodyType != BodyType.Dynamic)
                {
                    linearVelocity = Vector2.Zero;
                    angularVelocity = 0;
                    force = Vector2.Zero;
                    torque = 0;
                }
                awake = true;
                UpdateInverseMass();
            }
        }

        public bool IgnoreGravity
        {
            get { return ignoreGravity; }
            set { ignoreGravity = value; }
        }

        // Setting false freezes the body (velocities zeroed) until something wakes it.
        public bool Awake
        {
            get { return awake; }
            set
            {
                // In this stub only this setter ever puts a body to sleep. Farseer also puts
                // bodies to sleep by itself once they have rested for a while, when sleeping is
                // allowed.
                awake = value;
                if (!value)
                {
                    linearVelocity = Vector2.Zero;
                    angularVelocity = 0;
                    force = Vector2.Zero;
                    torque = 0;
                }
            }
        }

        public ContactEdge ContactList
        {
            get { return contactList; }
        }

        // Changes the velocity at once: v += impulse / Mass.
        public void ApplyLinearImpulse(Vector2 impulse)
        {
            if (bodyType != BodyType.Dynamic)
            {
                return;
            }
            awake = true;
            linearVelocity += impulse * invMass;
        }

        // Acts during the next Step, then is cleared.
        public void ApplyForce(Vector2 value)
        {
            if (bodyType != BodyType.Dynamic)
            {
                return;
            }
            awake = true;
            force += value;
        }

        // Acts during the next Step, then is cleared.
        public void ApplyTorque(float value)
        {
            if (bodyType != BodyType.Dynamic)
            {
                return;
            }
            awake = true;
            torque += value;
        }

        public void IgnoreCollisionWith(Body other)
        {
            if (other == null || other == this)
            {
                return;
            }
            if (ignored == null)
            {
                ignored = new HashSet<Body>();
            }
            if (other.ignored == null)
            {
                other.ignored = new HashSet<Body>();
            }
            ignored.Add(other);
            other.ignored.Add(this);
            if (world != null && world == other.world)
            {
                world.DestroyContactsBetween(this, other);
            }
        }

        public void RestoreCollisionWith(Body other)
        {
            if (other == null)
            {
                return;
            }
            if (ignored != null)
            {
                ignored.Remove(other);
            }
            if (other.ignored != null)
            {
                other.ignored.Remove(this);
            }
        }

        internal bool IsIgnoring(Body other)
        {
            return ignored != null && ignored.Contains(other);
        }

        // Takes the body out of its world; safe to call again and to keep using the body afterwards.
        public void Dispose()
        {
            if (disposed)
            {
                return;
            }
            disposed = true;
            if (world != null)
            {
                world.RemoveBody(this);
            }
            world = null;
        }

        private void UpdateInverseMass()
        {
            // A dynamic polygon or loop gets an inverse mass of zero here, so impulses, forces and
            // gravity never move it. Farseer simulates dynamic bodies of any shape.
            if (bodyType == BodyType.Dynamic && IsCircle)
            {
                float m = mass;
                if (!(m > 0) || float.IsInfinity(m))
                {
                    m = 1;
                }
                invMass = 1f / m;
            }
            else
            {
                invMass = 0;
            }
        }

        internal float SolverInvMass
        {
            get { return IsMover && awake ? invMass : 0; }
        }

        internal float SolverInvInertia
        {
            get { return IsMover && awake ? invInertia : 0; }
        }

        // Brings the world-space edges of a polygon or loop up to date with the body's pose.
        internal void UpdateEdges()
        {
            if (!edgesDirty)
            {
                return;
            }
            edgesDirty = false;
            Shape shape = fixture.Shape;
            if (shape.EdgeStart == null)
            {
                return;
            }
            int n = shape.EdgeStart.Length;
            edgeA = new Vector2[n];
            edgeB = new Vector2[n];
            edgeNormal = new Vector2[n];
            float c = (float)Math.Cos(rotation);
            float s = (float)Math.Sin(rotation);
            Vector2 min = new Vector2(float.MaxValue);
            Vector2 max = new Vector2(-float.MaxValue);
            for (int i = 0; i < n; i++)
            {
                edgeA[i] = ToWorld(shape.EdgeStart[i], c, s);
                edgeB[i] = ToWorld(shape.EdgeEnd[i], c, s);
                edgeNormal[i] = EdgeNormal(edgeA[i], edgeB[i]);
                min = Vector2.Min(min, Vector2.Min(edgeA[i], edgeB[i]));
                max = Vector2.Max(max, Vector2.Max(edgeA[i], edgeB[i]));
            }
            boundsMin = min;
            boundsMax = max;
        }

        private Vector2 ToWorld(Vector2 local, float c, float s)
        {
            if (rotation == 0)
            {
                return position + local;
            }
            return position + new Vector2(c * local.X - s * local.Y, s * local.X + c * local.Y);
        }

        // Unit normal to the right of a to b (the outside of a positive-area polygon); exact for axis-aligned edges.
        private static Vector2 EdgeNormal(Vector2 a, Vector2 b)
        {
            float dx = b.X - a.X;
            float dy = b.Y - a.Y;
            if (dx == 0 && dy == 0)
            {
                return Vector2.Zero;
            }
            if (dx == 0)
            {
                return new Vector2(Math.Sign(dy), 0);
            }
            if (dy == 0)
            {
                return new Vector2(0, -Math.Sign(dx));
            }
            float length = (float)Math.Sqrt(dx * dx + dy * dy);
            return new Vector2(dy / length, -dx / length);
        }
    }
}
