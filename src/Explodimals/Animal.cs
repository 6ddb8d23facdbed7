/*
 * Holds one animal's name and tint colour, with integer choices for its face, eyes, ears, mouth,
 * nose, hat and an extra feature.
 */
using Microsoft.Xna.Framework;

namespace Explodimals
{
    class Animal
    {
        public int face;
        public int mouth;
        public int nose;

        public int eyes;
        public int ears;

        public int hat;
        public int extra;

        public Color col;

        public string name;

        // mouth/nose/eyes/ears/hat/extra/colour

        public Animal(string na, int f, int ey, int ea, int m, int n, int h, int ex, byte r, byte g, byte b)
        {
            // Arguments come in the order name, face, eyes, ears, mouth, nose, hat, extra, then
            // the red, green and blue bytes that make col.
            face = f;
            eyes = ey;
            ears = ea;

            mouth = m;
            nose = n;

            hat = h;
            extra = ex;

            col = new Color(r, g, b);

            name = na;
        }
    }
}
