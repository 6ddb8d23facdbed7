/*
 * Builds and draws a hint panel that lists controller button icons, each beside a line of text.
 * AddButton appends rows to three parallel arrays and widens and re-anchors the panel. Draw,
 * called each frame, pads the height on its first call only, keeps the panel on screen, draws the
 * background through drawBG and then lays out the rows. When grower is set before rows are added,
 * the width starts at zero and widens over several Draw calls.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Explodimals
{
    class Tip
    {
        private string[] text;
        private Vector2[] sizes;
        public string[] buttons;
        private Vector2 pos;
        private Vector2 corner;
        private Vector2 bgScale;
        private float scale = 0.5f;
        private bool finished=false;

        public bool grower = false;
        /// <summary>
        /// Full target width; when grower is set, bgScale.X animates up to this value.
        /// </summary>
        private float scX;
        /// <summary>
        /// A vector shorter than 2 is read as a fraction of the screen, e.g. (1, 1) gives the
        /// bottom-right pixel; any other vector is taken as pixels. corner keeps the raw vector,
        /// and components equal to 0 or 1 pick the edges the panel is pushed away from.
        /// </summary>
        public Tip(Vector2 c)
        {
            if (c.Length() < 2)
            {
                pos = new Vector2(c.X * Game1.scrW, c.Y * Game1.scrH);
            }
            else
            {
                pos = c;
            }
            corner = c;
            bgScale = Vector2.Zero;

            buttons = new string[0];
        }

        /// <summary>
        /// Codes other than A, Y, B, LS and RS add no row.
        /// </summary>
        public void AddButton(string b, string t)
        {
            if (grower)
            {
                bgScale.X = scX;
            }
            if (b == "A" || b == "Y" || b == "B" || b == "LS" || b == "RS")
            {
                string[] tmp = new string[buttons.Length + 1];
                string[] tmpS = new string[buttons.Length + 1];
                Vector2[] tmpV = new Vector2[buttons.Length + 1];
                for (int i = 0; i < buttons.Length; i++)
                {
                    tmp[i] = buttons[i];
                    tmpS[i] = text[i];
                    tmpV[i] = sizes[i];  
                }
                tmp[buttons.Length] = b;
                tmpS[buttons.Length] = t;
                tmpV[buttons.Length] = Game1.font1.MeasureString(t);

                buttons = tmp;
                text = tmpS;
                sizes = tmpV;

                // The panel widens to the label width times 1.2 plus 60. Undoing and then redoing
                // the half-width shift keeps the anchored edge fixed, e.g. with scale 0.5, going
                // from width 200 to 300 moves a left-anchored panel 25 pixels right.
                if (sizes[buttons.Length - 1].X * 1.2 + 60 > bgScale.X)
                {
                    if (corner.X == 0)
                    {
                        pos.X -= bgScale.X * scale * 0.5f;
                    }
                    if (corner.X == 1)
                    {
                        pos.X += bgScale.X * scale * 0.5f;
                    }

                    bgScale.X = sizes[buttons.Length - 1].X * 1.2f + 60;

                    if (corner.X == 0)
                    {
                        pos.X += bgScale.X * scale * 0.5f;
                    }
                    if (corner.X == 1)
                    {
                        pos.X -= bgScale.X * scale * 0.5f;
                    }
                }
                // Each row adds 60 to the height and moves the centre half a scaled row away from
                // the anchored edge.
                bgScale.Y += 60;
                if (corner.Y == 1)
                {
                    pos.Y -= 30 * scale;
                }
                if (corner.Y == 0)
                {
                    pos.Y += 30 * scale;
                }
            }
            scX = bgScale.X;
            if (grower)
            {
                bgScale.X = 0;
            }
        }

        /// <summary>
        /// The caps are scaled to the panel height and sit outside the ends; the middle piece
        /// stretches to the full scaled width and height.
        /// </summary>
        public void drawBG(Render3D r, Vector2 p)
        {

            Texture2D bg1 = Game1.menBg1;
            Texture2D bg2 = Game1.menBg2;
            Texture2D bg3 = Game1.menBg3;

            float sY = bgScale.Y * scale;
            float sX = bgScale.X * scale;
            Vector2 bgY = new Vector2(sY / bg1.Height, sY / bg1.Height);
            
            Vector2 bgX = new Vector2(sX / bg2.Width, sY / bg2.Height);

            Vector2 left = p-new Vector2(sX/2, 0);

            Vector2 mid = p;

            Vector2 right = p + new Vector2(sX / 2, 0);

            r.AddTex(bg1, 10, left, bgY, Color.White, 1, 0, new Vector2(bg1.Width, bg1.Height / 2));
            r.AddTex(bg2, 10, mid, bgX, Color.White, 1, 0, new Vector2(bg2.Width / 2, bg2.Height / 2));
            r.AddTex(bg3, 10, right, bgY, Color.White, 1, 0, new Vector2(0, bg1.Height / 2));
        }

        public void Draw(Render3D r)
        {
            if (!finished)
            {
                // For example, 3 rows scale the height by 1 + 0.2*2/3 ≈ 1.133.
                float m = 1+0.2f*(buttons.Length-1)/(buttons.Length);
                bgScale.Y *= m;
                finished = true;
            }


            if (pos.X + (bgScale.X * scale) / 2 > Game1.scrW)
            {
                pos.X = Game1.scrW - (bgScale.X * scale) / 2;
            }
            if (pos.X - (bgScale.X * scale) / 2 <0)
            {
                pos.X = (bgScale.X * scale) / 2;
            }

            Texture2D bg = Game1.menBg;

            Vector2 p = pos;
            // Only the drawn centre p is pushed inward from the anchored corner; pos stays as it
            // is.
            if (corner.Y == 1)
            {
                p.Y -= (0.1f * bgScale.Y * scale) + Game1.scrH * 0.08f;
            }
            if (corner.Y == 0)
            {
                p.Y += (0.1f * bgScale.Y * scale) + Game1.scrH * 0.1f;
            }
            if (corner.X == 1)
            {
                p.X -= Game1.scrW * 0.1f;
            }
            if (corner.X == 0)
            {
                p.X += Game1.scrW * 0.1f;
            }
            drawBG(r, p);

            // Rows start one sixteenth of the scaled size in from the panel's top-left.
            float y = p.Y - bgScale.Y * 0.4375f * scale;
            float x = p.X - bgScale.X* 0.4375f * scale;
            for (int i = 0; i < buttons.Length; i++)
            {
                Texture2D b = null;
                switch (buttons[i])
                {
                    case "A":
                        b = ObjectHandler.pressA;
                        break;
                    case "B":
                        b = ObjectHandler.pressB;
                        break;
                    case "Y":
                        b = ObjectHandler.pressY;
                        break;
                    case "LS":
                        b = ObjectHandler.lStick;
                        break;
                    case "RS":
                        b = ObjectHandler.rStick;
                        break;
                }
                // Below full width, each row adds scX/5 instead of being drawn, so a one-row
                // grower panel needs five Draw calls before its row appears.
                if (bgScale.X >= scX)
                {
                    bgScale.X = scX;
                }
                if (bgScale.X >= scX)
                {
                    r.AddTex(b, 10, new Vector2(x, y), scale, Color.White, 1, 0, Vector2.Zero);
                    r.addString(Game1.font1, text[i], 10, new Vector2(x + b.Width * scale * 1.2f, y - 10 * scale) + sizes[i] / 2 * scale, scale, Game1.TextCol);
                    // This step matches the 60 per row added to the height in AddButton.
                    y += (60 * scale);
                }
                else
                    bgScale.X += scX / 5;
            }
        }
    }
}
