/*
 * A centre and radius for point tests; Contains uses strict less-than, so a point exactly on the
 * edge counts as outside.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Explodimals
{
    class Circle
    {
        public Vector2 pos;
        public float radius;

        public Circle(float x, float y, float r)
        {
            pos = new Vector2(x, y);
            radius = r;
        }

        public Circle(Vector2 p, float r)
        {
            pos = p;
            radius = r;
        }

        public bool Contains(Vector2 p)
        {
            if ((p - pos).Length() < radius)
            {
                return true;
            }
            return false;
        }
    }
}
