/*
 * A drawable record that holds a texture together with its position, scale, colour, alpha,
 * rotation, origin and depth. Constructors fill these fields with defaults that vary by overload:
 * white, unscaled, no rotation, and scrolling unless stated otherwise. Every constructor that
 * takes an alpha clamps it to 0..1. LeftEyePos and RightEyePos use depth to offset the position
 * sideways.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input.Touch;
using FarseerPhysics;
using System.Xml.Serialization;

using Microsoft.Xna.Framework.Storage;
using Microsoft.Xna.Framework.Input;

namespace Explodimals
{
    public class Tex3D
    {
        public Texture2D tx;
        /// <summary>
        /// Besides being passed on to the renderer, depth sets the sideways shift in LeftEyePos and
        /// RightEyePos.
        /// </summary>
        public float depth;
        public Vector2 pos, scaleV, origin;
        public Color col;
        public float alpha;
        public float rot;

        public bool scrolls;
        public bool shiny;

        public Tex3D(Texture2D t, float d, Vector2 p, float s, Color c, float a, float r, Vector2 o)
        {
            tx = t;
            depth = d;
            pos = p;
            scaleV = new Vector2(s, s);
            col = c;
            alpha = a;
            // Alpha is clamped, so 1.4 becomes 1 and -0.2 becomes 0.
            if (alpha > 1)
                alpha = 1;
            if (alpha < 0)
                alpha = 0;
            rot = r;
            origin = o;
            scrolls = true;

        }
        public Tex3D(Texture2D t, float d, Vector2 p, Vector2 s, Color c, float a, float r, Vector2 o)
        {
            tx = t;
            depth = d;
            pos = p;
            scaleV = s;
            col = c;
            alpha = a;
            if (alpha > 1)
                alpha = 1;
            if (alpha < 0)
                alpha = 0;
            rot = r;
            origin = o;
            scrolls = true;

        }

        /// <summary>
        /// The origin is the texture centre computed with integer halves; for example, a 33x20
        /// texture gives (16, 10).
        /// </summary>
        public Tex3D(Texture2D t, float d, Vector2 p, int cent)
        {
            tx = t;
            depth = d;
            pos = p;
            scaleV = new Vector2(1, 1);
            col = Color.White;
            alpha = 1;
            rot = 0;
            origin = new Vector2(t.Width / 2, t.Height / 2);
            scrolls = true;

        }
        /// <summary>
        /// This overload uses white, scale 1, no rotation, a top-left origin, and scrolling.
        /// </summary>
        public Tex3D(Texture2D t, float d, Vector2 p)
        {
            tx = t;
            depth = d;
            pos = p;
            scaleV = new Vector2(1, 1);
            col = Color.White;
            alpha = 1;
            rot = 0;
            origin = Vector2.Zero;
            scrolls = true;

        }

        public Tex3D(Texture2D t, float d, Vector2 p, float s, Color c, float a, float r, Vector2 o, bool scr)
        {
            tx = t;
            depth = d;
            pos = p;
            scaleV = new Vector2(s, s);
            col = c;
            alpha = a;
            if (alpha > 1)
                alpha = 1;
            if (alpha < 0)
                alpha = 0;
            rot = r;
            origin = o;
            scrolls = scr;

        }
        public Tex3D(Texture2D t, float d, Vector2 p, Vector2 s, Color c, float a, float r, Vector2 o, bool scr)
        {
            tx = t;
            depth = d;
            pos = p;
            scaleV = s;
            col = c;
            alpha = a;
            if (alpha > 1)
                alpha = 1;
            if (alpha < 0)
                alpha = 0;
            rot = r;
            origin = o;
            scrolls = scr;

        }

        public Tex3D(Texture2D t, float d, Vector2 p, bool scr)
        {
            tx = t;
            depth = d;
            pos = p;
            scaleV = new Vector2(1, 1);
            col = Color.White;
            alpha = 1;
            rot = 0;
            origin = Vector2.Zero;
            scrolls = scr;

        }



        /// <summary>
        /// Leaves every field at its default, for subclasses such as String3D that set the fields
        /// themselves.
        /// </summary>
        public Tex3D()
        { }

        /// <summary>
        /// The two eye positions shift X by depth * s in opposite directions. For example, pos
        /// (100, 50) with depth 10 and s 0.5 gives 105 for the left eye and 95 for the right. Depth
        /// 0 gives the same point for both, and a negative depth swaps the two sides.
        /// </summary>
        public Vector2 LeftEyePos(float s)
        {
            Vector2 p = pos;
            p.X += depth * s;

            return p;
        }
        public Vector2 RightEyePos(float s)
        {
            Vector2 p = pos;
            p.X -= depth * s;

            return p;
        }

    }
}
