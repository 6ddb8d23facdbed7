/*
 * Groups a surface's physical and visual properties: elasticity, mass, friction, rolling friction,
 * a destructable flag and textures. The constructor sets each of these except shiny, which stays
 * false.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Explodimals
{
    class Material
    {
        public string name;
        public float elasticity;
        public bool destructable;
        public bool shiny;
        public Texture2D[] tex;
        public float mass, friction, rollingFriction;

        public Material(float e, bool d, Texture2D[] t, float m, float f, float r, string n)
        {
            name = n;
            destructable = d;
            elasticity = e;
            tex = t;
            mass = m;
            friction = f;
            rollingFriction = r;
        }
    }
}
