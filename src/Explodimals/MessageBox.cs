/*
 * Shows a text message centred at a point over a three-part background that animates open before
 * the text appears. Each constructor measures the text in Game1.font1 and pads it by 1.2 (times
 * the scale, if given) to get the target size. Each Draw call renders the background at the
 * current size bgScale2 and then grows it one step. Width grows first while height stays at 5,
 * then height grows, and the text is drawn only once both reach the target. Passing true for b
 * starts at full size, so the text shows on the first Draw.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Explodimals
{
    public class MessageBox
    {
        public string text;
        public string[] textLines;
        public Vector2 bgScale;
        public Vector2 bgScale2;
        public Vector2 pos;
        public float scale = 1;

        public MessageBox(string s, Vector2 p, bool b)
        {
            SpriteFont font = Game1.font1;
            text = s;
            bgScale = font.MeasureString(text) * 1.2f;
            if (b) bgScale2 = bgScale;
            else bgScale2 = Vector2.Zero;
            pos = p;
        }

        public MessageBox(string s, Vector2 p, bool b, float sc)
        {
            scale = sc;
            SpriteFont font = Game1.font1;
            text = s;
            bgScale = font.MeasureString(text) * 1.2f * sc;
            if (b) bgScale2 = bgScale;
            else bgScale2 = Vector2.Zero;
            pos = p;
        }

        public MessageBox(string s, Vector2 p)
        {
            SpriteFont font = Game1.font1;
            text = s;
            bgScale = font.MeasureString(text) * 1.2f;
            bgScale2 = Vector2.Zero;
            pos = p;
        }

        public MessageBox(string s)
        {
            SpriteFont font = Game1.font1;
            text = s;
            bgScale = font.MeasureString(text) * 1.2f;
            bgScale2 = Vector2.Zero;
            pos = new Vector2(Game1.scrW / 2, Game1.scrH / 2);
        }

        public MessageBox()
        {
            text = "";
            // bgScale stays zero here, so Draw skips the animation and draws the empty text at
            // once.
            pos = new Vector2(Game1.scrW / 2, Game1.scrH / 2);
        }

        public void drawBG(Render3D r)
        {
            Texture2D bg1 = Game1.menBg1;
            Texture2D bg2 = Game1.menBg2;
            Texture2D bg3 = Game1.menBg3;

            float sY = bgScale2.Y;
            float sX = bgScale2.X;
            // The end caps scale evenly by height, keeping their shape; only the middle piece
            // stretches to the full width.
            Vector2 s1 = new Vector2(sY / bg1.Height, sY / bg1.Height);
            Vector2 s2 = new Vector2(sX / bg2.Width, sY / bg2.Height);
            Vector2 p1 = pos - new Vector2(sX / 2, 0);
            Vector2 p2 = pos;
            Vector2 p3 = pos + new Vector2(sX / 2, 0);

            // The left cap's origin is its right edge and the right cap's is its left edge, so
            // both meet the middle piece's ends at pos ± sX/2.
            r.AddTex(bg1, 10, p1, s1, Color.White, 1, 0, new Vector2(bg1.Width, bg1.Height / 2), false);
            r.AddTex(bg2, 10, p2, s2, Color.White, 1, 0, new Vector2(bg2.Width / 2, bg2.Height / 2), false);
            r.AddTex(bg3, 10, p3, s1, Color.White, 1, 0, new Vector2(0, bg1.Height / 2), false);
        }

        public void Draw(Render3D r, SpriteFont f)
        {
            drawBG(r);
            if (this.bgScale2.X < this.bgScale.X)
            {
                // A 100-wide target grows 0, 40, 80, 120, taking three calls; the width may
                // overshoot and stays at the larger size.
                bgScale2.X += bgScale.X / 2.5f;
                bgScale2.Y = 5;
            }
            else if (this.bgScale2.Y < this.bgScale.Y)
                bgScale2.Y += bgScale.Y / 5.0f;
            else
                r.addString(f, text, 10, pos, scale, Game1.TextCol);
        }

    }

}
