/*
 * Builds a wall of animal faces and animates it in two phases. The constructor and Reset compute a
 * staggered grid of target positions and place every Thing above the screen. Each Draw call then
 * drops one Thing at a time into its slot, and sets done once the last one lands. Explode switches
 * Draw to a second phase that pushes every Thing outward from the screen centre until none is left
 * in view, which sets done again. Draw handles both the per-frame movement and the rendering, and
 * it also plays animal sounds.
 */
using System;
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
    class Screen
    {


        Thing[] things;
        Vector2[] endPositions;
        Vector2[] speeds;
        int currentlyMoving = 0;
        float speed2;

        static float sp = 12f;
        static float sp2 = 4.33f;
        float speed;

        static float size = 150f;
        /// <summary>
        /// The cell count is truncated only after the two factors are multiplied. For an 800-by-480
        /// screen it is (int)(6.33 * 4.2) = 26, while the row width computed below is (int)6.33 =
        /// 6.
        /// </summary>
        static int num = (int)((Game1.scrW / size + 1f) * (Game1.scrH / size + 1f));

        public bool done;

        public bool exploding;


        public Screen(GraphicsDevice g)
        {
            int start = Game1.rnd.Next(0, ObjectHandler.animals.Length);
            things = new Thing[num];
            endPositions = new Vector2[num];
            speed = sp;
            speed2 = sp2;


            int across = (int)(Game1.scrW / size + 1f);
            for (int j = 0; j < things.Length; j++)
            {
                float xnum = Game1.scrW / size;
                float ynum = Game1.scrH / size;


                int line = j / across;
                int col = j % across;

                // scrW / xnum equals size, so columns sit one size apart. Even rows, including the
                // bottom row 0, are shifted half a cell to the right to stagger the wall.
                float x = col * (Game1.scrW / xnum);
                if (line % 2 == 0)
                    x += size / 2;
                // Row 0 lies on the bottom edge and later rows stack upward, so the wall fills
                // from the bottom as j increases.
                float y = Game1.scrH - line * size;

                endPositions[j] = new Vector2(x, y);
                // Every Thing starts two cells above the top edge, and Draw later moves it down to
                // endPositions[j].
                things[j] = new Thing(size, new Vector2(x, -2 * size), g);


                int thingNum = Game1.rnd.Next(ObjectHandler.animals.Length);
                if (thingNum >= ObjectHandler.animals.Length)
                    thingNum -= ObjectHandler.animals.Length;
                things[j].animal = thingNum;
                things[j].face = new Character(ObjectHandler.animals[thingNum]);
                // Rotation ranges from 0 to 6.2 radians. Size ranges from 105 to just under 225 in
                // 0.1 steps, and depth ranges from -40 to -1.
                things[j].rot = (float)Game1.rnd.Next(0, 63) / 10;
                things[j].size = Game1.rnd.Next((int)(size * 7f), (int)(size * 15f)) / 10f;
                things[j].depth = Game1.rnd.Next(-40, 0);



            }
        }
        public void Reset()
        {
            done = false;
            exploding = false;
            currentlyMoving = 0;
            speed = sp;
            speed2 = sp2;
            int across = (int)(Game1.scrW / size + 1f);
            int start = Game1.rnd.Next(things.Length);
            for (int j = 0; j < things.Length; j++)
            {
                float xnum = Game1.scrW / size;
                float ynum = Game1.scrH / size;

                int line = j / across;
                int col = j % across;

                float x = col * (Game1.scrW / xnum);
                if (line % 2 == 0)
                    x += size / 2;
                float y = Game1.scrH - line * size;

                endPositions[j] = new Vector2(x, y);
                things[j].pos = new Vector2(x, -2 * size);
                int ind = j + start;
                if (ind >= things.Length)
                    ind -= things.Length;

                things[j].rot = Game1.rnd.Next(0, 63) / 10f;
                things[j].depth = Game1.rnd.Next(-40, 0);
                // This uses the same 105-to-224 size range as the constructor, but only in whole
                // numbers.
                things[j].size = Game1.rnd.Next((int)(size * 0.7f), (int)(size * 1.5f));

                things[j].animal = Game1.rnd.Next(ObjectHandler.animals.Length);
                things[j].face = new Character(ObjectHandler.animals[things[j].animal]);

            }
        }

        public void Explode()
        {
            exploding = true;
            done = false;
            speeds = new Vector2[things.Length];
            for (int j = 0; j < things.Length; j++)
            {
                speeds[j] = things[j].pos - new Vector2(Game1.scrW / 2, Game1.scrH / 2);
                speeds[j].Normalize();
                // Each Thing flies straight away from the screen centre at 100 pixels per Draw
                // call.
                speeds[j] *= 100;
            }
        }

        public void Draw(Render3D r, Texture2D d)
        {
            if (!done)
            {
                if (exploding)
                {
                    bool b = true;
                    for (int j = 0; j < things.Length; j++)
                    {
                        things[j].pos += speeds[j];
                        things[j].depth++;
                        float sD = things[j].size / 2;

                        // A Thing counts as visible until it is more than half its size beyond an
                        // edge, and a single visible Thing keeps the explosion running.
                        if (things[j].pos.X > -sD && things[j].pos.Y > -sD && things[j].pos.X < Game1.scrW + sD && things[j].pos.Y < Game1.scrH + sD)
                            b = false;
                    }
                    if (b)
                        done = true;
                }
                else
                {
                    // The falling Thing gains half its speed each frame. The first Thing falls at
                    // 12, 18, 27 and so on, and every later one starts at 4.33. When the next step
                    // would pass the target, the Thing snaps to it instead, so it never
                    // overshoots.
                    if (things[currentlyMoving].pos.Y + speed < endPositions[currentlyMoving].Y)
                    {
                        things[currentlyMoving].pos.Y += speed;

                        speed *= 1.5f;
                    }
                    else
                    {
                        things[currentlyMoving].pos = endPositions[currentlyMoving];

                        currentlyMoving++;
                        speed2 = sp2;
                        speed = speed2;
                        if (currentlyMoving == things.Length)
                            done = true;
                    }
                }
            }

            foreach (Thing t in things)
            {
                // Update runs on every face because it is evaluated first. A sound plays only for
                // faces below the top edge and outside the explosion phase. Panning maps X from
                // 0..scrW onto -1..1, so for example X = scrW/4 gives -0.5.
                if (t.face.Update(true) && t.pos.Y > 0 && !exploding)
                {
                    float panning = (t.pos.X / Game1.scrW - 0.5f) * 2;
                    Game1.audio.PlayAnimalSound(t.animal, panning);
                }

                t.Draw(r, d, Vector2.Zero);
            }

            return;
        }
    }
}
