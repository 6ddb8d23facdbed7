/*
 * Pairs a texture with an integer setting. The constructor sets only the texture, so setting
 * starts at zero.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Explodimals
{
    class FacePart
    {
        public Texture2D tex;
        public int setting;

        public FacePart(Texture2D t)
        {
            tex = t;
        }
    }
}
