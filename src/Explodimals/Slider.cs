/*
 * A horizontal slider whose only state is the pointer's pixel offset from the bar centre, which
 * Update keeps within plus or minus half the width. GetValue and SetOffset convert between that
 * offset and a value, and Draw places the pointer at pos.X + offset.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input.Touch;
using FarseerPhysics;


using Microsoft.Xna.Framework.Storage;
using Microsoft.Xna.Framework.Input;


namespace Explodimals
{
    class Slider
    {
        public float min, max, offset, width;
        public Vector2 pos;

        public Color col;

        public Slider(float mn, float mx)
        {
            min = mn; max = mx;
            offset = 0;
            pos = new Vector2(Game1.scrW / 2, Game1.scrH / 2);
            width = 300;
            col = Color.White;
        }

        /// <summary>
        /// returns the value of this slider (a float from 0 to max - min)
        /// </summary>
        public float GetValue()
        {
            float v = width / 2 + offset; //from 0 to width
            // Example: with width 300, min 0, max 10 and offset 0, the result is (150 + 0) / 300 *
            // 10 = 5. min is not added back to the result.
            v = v / width * (max - min); //from 0 to max - min
            return v;

        }

        public void SetOffset(float val)
        {
            // This is the inverse of GetValue: val 5 gives 5 / 10 * 300 - 150 = 0. There is no
            // clamping here, so an out-of-range value leaves the pointer past the bar until the
            // next Update.
            offset = (val / (max - min)) * width - width / 2;
        }

        /// <summary>
        /// updates slider - input is -1 for left, or 1 for right
        /// </summary>
        public void Update(float input)
        {
            // Each call moves the pointer 2 pixels, so with width 300 a full sweep takes 150
            // calls.
            offset += input * 2;
            if (offset > width / 2)
                offset = width / 2;
            else if (offset < -width / 2)
                offset = -width / 2;

            return;
        }

        /// <summary>
        /// pass bar texture and pointer texture
        /// </summary>
        public void Draw(Render3D r, Texture2D bar, Texture2D pointer, bool selected)
        {
            // The pointer's origin is its bottom centre, so adding half its height puts the
            // pointer's bottom half a pointer below pos.
            Vector2 p = new Vector2(pos.X + offset, pos.Y + pointer.Height / 2);

            if (selected)
            {
                // A non-white slider first gets a white bar 8 pixels larger, which shows as an
                // outline.
                if (!col.Equals(Color.White))
                    r.AddTex(bar, 0, pos, new Vector2((width + 8) / bar.Width, (bar.Height + 8f) / bar.Height), Color.White, 1.0f, 0, new Vector2(bar.Width / 2, 3), false);
                r.AddTex(bar, 0, pos, new Vector2(width / bar.Width, 1), col, 1.0f, 0, new Vector2(bar.Width / 2, 0), false);
                r.AddTex(pointer, 10, p, new Vector2(1, 1), Color.White, 1.0f, 0, new Vector2(pointer.Width / 2, pointer.Height), false);
            }
            else
            {
                // An unselected slider uses a quarter of each colour channel, so for example (200,
                // 100, 40) becomes (50, 25, 10).
                Color c2 = new Color(col.R / 4, col.G / 4, col.B / 4);
                r.AddTex(bar, 0, pos, new Vector2(width / bar.Width, 1), c2, 1.0f, 0, new Vector2(bar.Width / 2, 0), false);
                r.AddTex(pointer, 10, p, new Vector2(1, 1), Color.DarkGray, 1.0f, 0, new Vector2(pointer.Width / 2, pointer.Height), false);
            }
        }

    }
}
