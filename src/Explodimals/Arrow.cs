/*
 * Places and animates an on-screen arrow that points from the screen centre toward a target. One
 * Update overload picks the non-ignored object listed in winThings that is nearest to things[0]
 * and aims at it in screen space; the other aims along a given direction. Both set pos and rot,
 * then slide pos back along the centre-to-target line so it stays inside a 10% margin of each
 * screen edge. Draw advances the bob and fade animation and submits the texture to the renderer at
 * pos plus the bob offset.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using FarseerPhysics.Dynamics;
using Microsoft.Xna.Framework.Graphics;

namespace Explodimals
{
    class Arrow
    {
        /// <summary>
        /// Screen-space anchor for the arrow, written by Update and read by Draw.
        /// </summary>
        Vector2 pos;

        Vector2 offset;
        /// <summary>
        /// Bob distance along the arrow's axis; it swings between about -10 and 10 in steps of
        /// speed, with inOut giving the current direction.
        /// </summary>
        float move;
        bool inOut;

        /// <summary>
        /// Angle in radians measured clockwise from screen-up, as produced by Atan2(x, -y).
        /// </summary>
        float rot;
        public Arrow()
        {
            alphUp = true;
            alpha = 0.2f;

            speed = 2;
            scale = 0.7f;
        }

        public Arrow(float sc, float sp)
        {
            scale = sc;
            alphUp = true;
            alpha = 0.2f;

            speed = sp;
        }

        /// <summary>
        /// alpha pulses between 0.25 and 0.6 in steps of 0.002 per Draw, starting from 0.2 and
        /// rising.
        /// </summary>
        bool alphUp;
        float alpha;
        float scale;
        float speed;
        public void Update(GameObject[] things, int[] winThings, Vector2 scroll)
        {
            int scrW = Game1.scrW;
            int scrH = Game1.scrH;

            //find which is closest

            float smallestDis = 9999999;
            int smallestN = -1;

            float dis = 0;

            // Distances are measured from things[0], not from the screen centre; ignored objects
            // are skipped, and if none remain pos and rot keep their previous values.
            foreach (int k in winThings)
            {
                if (!things[k].ignore)
                {
                    dis = (things[0].pos - things[k].pos).Length();

                    if (dis < smallestDis)
                    {
                        smallestDis = dis;
                        smallestN = k;
                    }
                }
            }

            if (smallestN < 0)
            {
                return;
            }

            // Converts the target to screen coordinates by removing the camera scroll.
            Vector2 cakePos = things[smallestN].pos - scroll;

            Vector2 centre = new Vector2(scrW / 2, scrH / 2);

            float size = things[smallestN].size;




            Vector2 dif = cakePos - centre;

            rot = (float)Math.Atan2(dif.X, -dif.Y);

            dif.Normalize();
            dif *= size / 2;

            // Pulls the anchor back toward the centre by half the target's size, so the arrow sits
            // at the target's edge rather than its middle.
            pos = cakePos - dif;


            // Each clamp slides pos along the unit centre-to-target line until the offending
            // coordinate lands on the margin. Example: scrW 1000, pos.X 50, dif (-0.8, 0.6):
            // toScreen is 50, times is 62.5, pos moves by (50, -37.5), so pos.X becomes 100. dif
            // is renormalised first because an earlier clamp may have scaled it.
            if (pos.X < scrW * 0.1f)
            {
                dif.Normalize();
                float toScreen = scrW * 0.1f - pos.X;

                float times = -toScreen / dif.X;

                dif *= times;
                pos -= dif;
            }
            else if (pos.X > scrW * 0.9f)
            {
                dif.Normalize();
                float toScreen = pos.X - scrW * 0.9f;

                float times = toScreen / dif.X;

                dif *= times;
                pos -= dif;
            }

            if (pos.Y < scrH * 0.1f)
            {
                dif.Normalize();
                float toScreen = scrH * 0.1f - pos.Y;

                float times = (-toScreen / dif.Y);

                dif *= times;
                pos -= dif;
            }
            else if (pos.Y > scrH * 0.9f)
            {
                dif.Normalize();
                float toScreen = pos.Y - scrH * 0.9f;

                float times = toScreen / dif.Y;

                dif *= times;
                pos -= dif;
            }
        }

        public void Update(Vector2 direction)
        {
            int scrW = Game1.scrW;
            int scrH = Game1.scrH;

            Vector2 centre = new Vector2(scrW / 2, scrH / 2);

            // Direction components in -1..1 map across the screen; on a 1280x720 screen (1, 0)
            // gives (1280, 360), which the clamp below then pulls to x 1152.
            Vector2 arrowPos = centre * direction + centre;
            
            Vector2 dif = arrowPos - centre;

            rot = (float)Math.Atan2(dif.X, -dif.Y);

            dif.Normalize();

            // Unlike the other overload, the anchor is pulled back by only one pixel.
            pos = arrowPos - dif;


            if (pos.X < scrW * 0.1f)
            {
                dif.Normalize();
                float toScreen = scrW * 0.1f - pos.X;

                float times = -toScreen / dif.X;

                dif *= times;
                pos -= dif;
            }
            else if (pos.X > scrW * 0.9f)
            {
                dif.Normalize();
                float toScreen = pos.X - scrW * 0.9f;

                float times = toScreen / dif.X;

                dif *= times;
                pos -= dif;
            }

            if (pos.Y < scrH * 0.1f)
            {
                dif.Normalize();
                float toScreen = scrH * 0.1f - pos.Y;

                float times = (-toScreen / dif.Y);

                dif *= times;
                pos -= dif;
            }
            else if (pos.Y > scrH * 0.9f)
            {
                dif.Normalize();
                float toScreen = pos.Y - scrH * 0.9f;

                float times = toScreen / dif.Y;

                dif *= times;
                pos -= dif;
            }
        }
        
        /// <summary>
        /// Animation state advances per Draw call, so it runs at the draw rate and speeds up if
        /// Draw is called more than once per frame.
        /// </summary>
        public void Draw(Render3D r, Texture2D tex)
        {
            if (inOut)
            {
                move += speed;
                if (move > 10)
                    inOut = false;
            }
            else
            {
                move -= speed;
                if (move < -10)
                    inOut = true;
            }

            // (-sin rot, cos rot) is the reverse of the pointing direction, so a positive move
            // shifts the arrow back toward the centre and a negative one toward the target.
            offset = new Vector2(0, 0);
            offset.X = -(float)Math.Sin(rot);
            offset.Y = (float)Math.Cos(rot);
            offset.Normalize();
            offset *= move;

            if (alphUp)
            {
                alpha += 0.002f;
                if (alpha >= 0.6)
                {
                    alphUp = false;
                }
            }
            else
            {
                alpha -= 0.002f;

                if (alpha <= 0.25f)
                {
                    alphUp = true;
                }
            }

            // Drawn at depth 20 with the origin at the middle of the texture's top edge, which is
            // the point rotation pivots about.
            r.AddTex(tex, 20, pos + offset, scale, Color.White * alpha, 1, rot, new Vector2(tex.Width / 2, 0), false);
        }

        
    }
}
