/*
 * Turns lines of credit text into Thing objects, one per letter or digit. Each gets a generated
 * texture of a faint random-coloured face behind the character, drawn in the inverse colour.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Explodimals
{
    class Credit
    {
        string[] text;
        float height;

        public Credit(string[] s,float h)
        {
            text = s;
            height = h;
        }

        public Thing[] CreateThings(GraphicsDevice gd)
        {
            // The block starts text.Length*100 above height. With height -300 and two lines, the
            // first row sits at y = -500 and the next at -450.
            float y = height-text.Length*100;
            Thing[] things = new Thing[0];
            foreach (string line in text)
            {
                // Centres the row assuming 50 px per character: "Code" starts at scrW/2 - 100 and
                // spans 200 px.
                float x = Game1.scrW / 2 - line.Length * 25;
                foreach (char ch in line)
                {
                    if (char.IsLetterOrDigit(ch))
                    {
                        Thing t = new Thing(48, new Vector2(x, y), gd);
                        t.tex = CreateTex(ch, gd);
                        t.sloooow = true;
                        things = ObjectHandler.AddObject<Thing>(things, t);
                    }
                    // x advances for every character, so spaces and punctuation leave gaps without
                    // creating Things.
                    x += 50;
                }
                y += 50;
            }
            return things;
        }

        public Texture2D CreateTex(char ch, GraphicsDevice gd)
        {
            float s = 200;
            RenderTarget2D rt = Game1.CreateDXTRenderTarget(gd, (int)s, (int)s);
            gd.SetRenderTarget(rt);
            gd.Clear(Color.Transparent);
            SpriteBatch sb = new SpriteBatch(gd);
            sb.Begin();
            Color cc = new Color();
            cc.R = (byte)Game1.rnd.Next(256);
            cc.G = (byte)Game1.rnd.Next(256);
            cc.B = (byte)Game1.rnd.Next(256);
            // Alpha 2 keeps the background face barely visible.
            cc.A = 2;
            Texture2D tx2 = FaceDesigner.faces[0].tex;
            Vector2 i = new Vector2(s / 2, s / 2);
            Vector2 j = new Vector2(tx2.Width / 2, tx2.Height / 2);
            float scalef = s / tx2.Width;
            // The face is scaled to twice the 200 px canvas, so only its middle shows.
            scalef *= 2;
            sb.Draw(tx2, i, null, cc, 0, j, scalef, SpriteEffects.None, 1);
            //Calculate Font size
            Vector2 fontSize = Game1.font1.MeasureString(ch.ToString());
            //draw character centered
            cc.R = (byte)(255 - cc.R);
            cc.G = (byte)(255 - cc.G);
            cc.B = (byte)(255 - cc.B);
            cc.A = 255;
            // Scales the glyph so its larger side fills 200 px: a 40x50 measurement gives scale 4,
            // or 160x200 px.
            sb.DrawString(Game1.font1, ch.ToString(), new Vector2(s / 2, s / 2), cc, 0, fontSize / 2, s / (Math.Max(fontSize.X, fontSize.Y)), SpriteEffects.None, 1);
            sb.End();
            sb.Dispose();
            gd.SetRenderTarget(null);
            return rt;
        }
    }
}
