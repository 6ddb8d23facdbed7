/*
 * Draws one parallax background layer that tiles horizontally and, depending on vertScroll,
 * optionally scrolls or tiles vertically, with mode 3 alternating upright and mirrored rows. The
 * layer moves by the camera scroll divided by half its depth, so more negative depths move less,
 * and it also drifts by speed on each Draw. SetOffset lines the texture up with the level once the
 * level size is known; until it is called offset is zero. Draw then wraps the tile position into
 * range and submits the main tile plus whichever neighbours are needed to cover the screen.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using FarseerPhysics.Dynamics;
using FarseerPhysics.Collision.Shapes;
using FarseerPhysics.Common;
using Microsoft.Xna.Framework.Graphics;

namespace Explodimals
{
    class bgLayer
    {
        public Texture2D tex;
        float depth;
        Vector2 scrollPos;
        /// <summary>
        /// 0 or below: no vertical movement; 1: vertical parallax; 2: vertical tiling; 3: vertical
        /// tiling with rows flipped alternately.
        /// </summary>
        int vertScroll;

        Vector2 moved;
        float speed;

        bool upsidedown;

        /// <summary>
        /// Depth must be negative for the parallax divisions; any d of 0 or above is replaced by
        /// -1.
        /// </summary>
        public bgLayer(Texture2D t, float d, int v, float s)
        {
            tex = t;

            if (d >= 0)
                d = -1;

            depth = d;

            scrollPos = Vector2.Zero;

            vertScroll = v;

            speed = s;
        }


        Vector2 offset;

        /// <summary>
        /// Starts from the texture centred horizontally and bottom-aligned, then shifts by half the
        /// level's extra width and its extra height divided by the parallax factor. Example: tex
        /// 2000 wide, scrW 1280, level 5280 wide, depth -4: us.X is 360, lvl.X is 2000, the divisor
        /// is 2, so offset.X is -640.
        /// </summary>
        public void SetOffset(Vector2 levelSize)
        {
            Vector2 us = Vector2.Zero;
            us.X = (tex.Width - Game1.scrW) / 2f;
            us.Y = tex.Height - Game1.scrH;

            Vector2 lvl = Vector2.Zero;
            lvl.X = (levelSize.X - Game1.scrW) / 2;
            lvl.Y = levelSize.Y - Game1.scrH;

            us.X = us.X - (lvl.X) / ((-depth) / 2);
            us.Y = us.Y - (lvl.Y) / ((-depth) / 2);

            offset = us;
        }

        public void Draw(Render3D r, Vector2 scroll, bool upsideDown)
        {
            Color col = Color.White;
            if (ObjectHandler.hasBeenNuked)
            {
                col = new Color(160, 95, 30);
            }

            // moved accumulates the drift; it is wrapped only when it passes tex.Width, which
            // happens only for a negative speed.
            scroll += moved;
            moved.X -= speed;

            if (moved.X > tex.Width)
            {
                moved.X -= tex.Width;
            }

            // Because depth is negative the layer shifts the same screen direction as the
            // foreground, at 2 / |depth| of its rate: depth -4 and scroll.X 400 give -200 before
            // the offset.
            scrollPos.X = scroll.X / (depth / 2);
            scrollPos.X -= offset.X;

            if (vertScroll > 0)
            {
                scrollPos.Y = scroll.Y / (depth / 2);
                scrollPos.Y -= offset.Y;
            }
            else if (upsideDown)
            {
                // The upsideDown argument is read only when vertScroll is 0 or below, and it only
                // ever sets this flag, never clears it.
                upsidedown = true;
            }

            // Wraps X into (-tex.Width, scrW] so the main tile always overlaps or borders the
            // screen.
            while (scrollPos.X < -tex.Width)
            {
                scrollPos.X += tex.Width;
            }

            while (scrollPos.X > Game1.scrW)
            {
                scrollPos.X -= tex.Width;
            }

            if (vertScroll == 2 || vertScroll == 3)
            {
                // Counts vertical wraps; in mode 3 an odd count draws the main tile flipped.
                int upordown = 0;

                while (scrollPos.Y < -tex.Height)
                {
                    scrollPos.Y += tex.Height;
                    upordown++;
                }

                while (scrollPos.Y > tex.Height)
                {
                    scrollPos.Y -= tex.Height;
                    upordown++;
                }

                if(vertScroll == 3)
                {
                    if(upordown % 2 == 0)
                    {
                        upsidedown = false;
                    }
                    else
                    {
                        upsidedown = true;
                    }
                }
            }

            if (!upsidedown)
            {
                r.AddTex(tex, depth, scrollPos, 1, col, 1, 0, Vector2.Zero, false);

                // depth * 2 is negative, so the left neighbour is drawn unless the main tile
                // starts more than 2 x |depth| pixels left of the screen edge; the right neighbour
                // check allows the same slack.
                if (scrollPos.X > depth * 2)
                {
                    r.AddTex(tex, depth, scrollPos + new Vector2(-tex.Width, 0), 1, col, 1, 0, Vector2.Zero, false);
                }

                if (scrollPos.X + tex.Width < Game1.scrW + (-depth * 2))
                {
                    r.AddTex(tex, depth, scrollPos + new Vector2(tex.Width, 0), 1, col, 1, 0, Vector2.Zero, false);
                }
            }
            else
            {
                // A Y scale of -1 draws the tile mirrored vertically.
                r.AddTex(tex, depth, scrollPos, new Vector2(1, -1), col, 1, 0, Vector2.Zero, false);

                if (scrollPos.X > depth * 2)
                {
                    r.AddTex(tex, depth, scrollPos + new Vector2(-tex.Width, 0), new Vector2(1, -1), col, 1, 0, Vector2.Zero, false);
                }

                if (scrollPos.X + tex.Width < Game1.scrW + (-depth * 2))
                {
                    r.AddTex(tex, depth, scrollPos + new Vector2(tex.Width, 0), new Vector2(1, -1), col, 1, 0, Vector2.Zero, false);
                }
            }

            // Mode 2 adds the row above when the tile's top edge is below the screen top, and the
            // row below when its bottom edge is above the screen bottom, each with side
            // neighbours.
            if (vertScroll == 2)
            {
                if (scrollPos.Y > 0)
                {
                    r.AddTex(tex, depth, scrollPos - new Vector2(0, tex.Height), 1, col, 1, 0, Vector2.Zero, false);

                    if (scrollPos.X > depth * 2)
                    {
                        r.AddTex(tex, depth, scrollPos + new Vector2(-tex.Width, -tex.Height), 1, col, 1, 0, Vector2.Zero, false);
                    }

                    if (scrollPos.X + tex.Width < Game1.scrW + (-depth * 2))
                    {
                        r.AddTex(tex, depth, scrollPos + new Vector2(tex.Width, -tex.Height), 1, col, 1, 0, Vector2.Zero, false);
                    }
                }

                if (scrollPos.Y + tex.Height < Game1.scrH)
                {
                    r.AddTex(tex, depth, scrollPos - new Vector2(0, -tex.Height), 1, col, 1, 0, Vector2.Zero, false);

                    if (scrollPos.X > depth * 2)
                    {
                        r.AddTex(tex, depth, scrollPos + new Vector2(-tex.Width, tex.Height), 1, col, 1, 0, Vector2.Zero, false);
                    }

                    if (scrollPos.X + tex.Width < Game1.scrW + (-depth * 2))
                    {
                        r.AddTex(tex, depth, scrollPos + new Vector2(tex.Width, tex.Height), 1, col, 1, 0, Vector2.Zero, false);
                    }
                }
            }
            else if (vertScroll == 3)
            {
                // Mode 3 draws the extra rows in the opposite orientation to the main tile, so
                // upright and mirrored rows alternate.
                if (upsidedown)
                {
                    if (scrollPos.Y > 0)
                    {
                        if (scrollPos.X > depth * 2)
                        {
                            r.AddTex(tex, depth, scrollPos + new Vector2(-tex.Width, -tex.Height), 1, col, 1, 0, Vector2.Zero, false);
                        }

                        r.AddTex(tex, depth, scrollPos - new Vector2(0, tex.Height), 1, col, 1, 0, Vector2.Zero, false);
                    }

                    if (scrollPos.Y + tex.Height < Game1.scrH)
                    {
                        r.AddTex(tex, depth, scrollPos - new Vector2(0, -tex.Height), 1, col, 1, 0, Vector2.Zero, false);
                    }

                    if (scrollPos.X > depth * 2)
                    {
                        r.AddTex(tex, depth, scrollPos + new Vector2(-tex.Width, tex.Height), 1, col, 1, 0, Vector2.Zero, false);
                    }

                    if (scrollPos.X + tex.Width < Game1.scrW + (-depth * 2))
                    {
                        r.AddTex(tex, depth, scrollPos + new Vector2(tex.Width, -tex.Height), 1, col, 1, 0, Vector2.Zero, false);
                    }
                }
                else
                {
                    if (scrollPos.Y > 0)
                    {
                        if (scrollPos.X > depth * 2)
                        {
                            r.AddTex(tex, depth, scrollPos + new Vector2(-tex.Width, -tex.Height), new Vector2(1, -1), col, 1, 0, Vector2.Zero, false);
                        }

                        r.AddTex(tex, depth, scrollPos - new Vector2(0, tex.Height), new Vector2(1, -1), col, 1, 0, Vector2.Zero, false);
                    }

                    if (scrollPos.Y + tex.Height < Game1.scrH)
                    {
                        r.AddTex(tex, depth, scrollPos - new Vector2(0, -tex.Height), new Vector2(1, -1), col, 1, 0, Vector2.Zero, false);
                    }

                    if (scrollPos.X > depth * 2)
                    {
                        r.AddTex(tex, depth, scrollPos + new Vector2(-tex.Width, tex.Height), new Vector2(1, -1), col, 1, 0, Vector2.Zero, false);
                    }

                    if (scrollPos.X + tex.Width < Game1.scrW + (-depth * 2))
                    {
                        r.AddTex(tex, depth, scrollPos + new Vector2(tex.Width, -tex.Height), new Vector2(1, -1), col, 1, 0, Vector2.Zero, false);
                    }
                }
            }
        }
    }
}
