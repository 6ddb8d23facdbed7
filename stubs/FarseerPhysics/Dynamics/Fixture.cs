// A small replacement written for Explodimals, standing in for the Farseer Physics Engine API
// (not Farseer's code): a body's collision shape, the body types and the collision event signature.

using FarseerPhysics.Collision.Shapes;
using FarseerPhysics.Dynamics.Contacts;

namespace FarseerPhysics.Dynamics
{
    public enum BodyType
    {
        Static,
        Dynamic
    }

    // Called when two bodies begin to touch, with the handler's own fixture first; returning false
    // cancels the collision response for this step.
    public delegate bool OnCollisionEventHandler(Fixture fixtureA, Fixture fixtureB, Contact contact);

    public class Fixture
    {
        private readonly Body body;
        private readonly Shape shape;

        internal Fixture(Body body, Shape shape)
        {
            this.body = body;
            this.shape = shape;
        }

        public Body Body
        {
            get { return body; }
        }

        public Shape Shape
        {
            get { return shape; }
        }

        public float Restitution
        {
            get { return body.Restitution; }
        }

        // Whether collisions between this fixture's body and the other fixture's body are switched off.
        public bool IsFixtureIgnored(Fixture fixture)
        {
            if (fixture == null || fixture.body == body)
            {
                return false;
            }
            return body.IsIgnoring(fixture.body);
        }
    }
}
