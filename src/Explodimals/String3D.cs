/*
 * Turns a string into a Tex3D by rendering it once into its own texture at construction. Each
 * constructor sets the text, font, tint and depth, shifts pos back by half the scaled text size,
 * and then calls GenerateTex to fill tx. The constructors differ only in scrolling and rotation.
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
    class String3D : Tex3D
    {
        public SpriteFont font;
        public string text;
        public float scale;

        public String3D(SpriteFont f, string s, float d, Vector2 p, float sc, Color c, GraphicsDevice gd)
        {
            text = s;
            font = f;
            depth = d;
            pos = p;
            scale = sc;
            col = c;
            alpha = 1;
            rot = 0;
            // origin is half the scaled text size, and pos is moved back by the same amount.
            origin = f.MeasureString(s) * scale / 2;
            pos -= origin;
            scrolls = false;
            tx = GenerateTex(gd);
        }
        public String3D(SpriteFont f, string s, float d, Vector2 p, float sc, Color c, bool scr, GraphicsDevice gd)
        {
            text = s;
            font = f;
            depth = d;
            pos = p;
            scale = sc;
            col = c;
            alpha = 1;
            rot = 0;
            origin = f.MeasureString(s) * scale / 2;
            pos -= origin;
            scrolls = scr;
            tx = GenerateTex(gd);
        }
        /// <summary>
        /// This overload always scrolls and takes the rotation from r.
        /// </summary>
        public String3D(SpriteFont f, string s, float d, Vector2 p, float sc, Color c, float r, GraphicsDevice gd)
        {
            text = s;
            font = f;
            depth = d;
            pos = p;
            scale = sc;
            col = c;
            alpha = 1;
            rot = 0;

            origin = f.MeasureString(s) * sc / 2;
            pos -= origin;
            scrolls = true;
            rot = r;
            tx = GenerateTex(gd);

        }
        public Texture2D GenerateTex(GraphicsDevice gd)
        {

            Vector2 v = font.MeasureString(text);
            // The texture is the text's measured size at scale 1, truncated to whole pixels. scale
            // affects only origin and pos.
            RenderTarget2D r = new RenderTarget2D(gd, (int)v.X, (int)v.Y);
            gd.SetRenderTarget(r);
            gd.Clear(Color.Transparent);
            SpriteBatch sb = new SpriteBatch(gd);

            sb.Begin();
            // The text is drawn in light gray, so the stored col is applied later as a tint.
            sb.DrawString(font, text, Vector2.Zero, Color.LightGray, 0, Vector2.Zero, 1, SpriteEffects.None, 1);
            sb.End();
            sb.Dispose();

            // Resetting the target to null returns drawing to the back buffer and frees r for use
            // as a texture. Any target that was set before this call is not restored.
            gd.SetRenderTarget(null);

            return r;


        }
    }
}
