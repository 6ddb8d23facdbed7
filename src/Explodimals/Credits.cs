/*
 * Builds the credits level. Each Credit block is stacked upward from the origin according to the
 * running line count, and every letter becomes a Thing added to the level. Two larger Things are
 * placed, the level is widened and deepened, and two rectangular floor polygons are added below.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace Explodimals
{
    class Credits
    {
        Credit[] credits;
        public Level level;

        public Credits(GraphicsDevice gd)
        {
            level = new Level(gd);
            int i = 0;
            credits = new Credit[10];
            string[] s;
            s = new string[] { "Code", "Sam Rivers", "Farseer Physics" };
            // i is the total line count of the earlier blocks. Block 0 gets height 0, so its three
            // lines start at y -300. Block 1 gets height -300, so its two lines start at -500,
            // stacking each block above the last.
            credits[0] = new Credit(s, -1 * i * 100);
            i += s.Length;
            s = new string[] { "Art", "Sam Rivers" };
            credits[1] = new Credit(s, -1 * i * 100);
            i += s.Length;
            s = new string[] { "Design", "Sam Rivers" };
            credits[2] = new Credit(s, -1 * i * 100);
            i += s.Length;
            s = new string[] { "Sound", "Sam Rivers", "freesound", "freesfx" };
            credits[3] = new Credit(s, -1 * i * 100);
            i += s.Length;
            s = new string[] { "Music", "Sam Rivers","Lee Morgan" };
            credits[4] = new Credit(s, -1 * i * 100);
            i += s.Length;
            s = new string[] { "Testing", "Sam Rivers" };
            credits[5] = new Credit(s, -1 * i * 100);
            i += s.Length;
            s = new string[] { "Levels", "Sam Rivers" };
            credits[6] = new Credit(s, -1 * i * 100);
            i += s.Length;
            s = new string[] { "Project Management", "Sam Rivers" };
            credits[7] = new Credit(s, -1 * i * 100);
            i += s.Length;
            s = new string[] { "Catering", "Sam Rivers" };
            credits[8] = new Credit(s, -1 * i * 100);
            i += s.Length;
            s = new string[] { "Special Thanks", "Sam Rivers" };
            credits[9] = new Credit(s, -1 * i * 100);
            i += s.Length;
            // Writes indices 0 and 1 directly, so the Level constructor must provide at least two
            // slots.
            level.things[0] = new Thing(96, new Vector2(Game1.scrW / 2 + 100, 400), gd);
            // After all ten blocks, i is 24, which puts this Thing at y -2756, above all the text.
            // It uses size.X before the widening below.
            level.things[1] = new Thing(192, new Vector2(level.size.X / 2, -1 * i * 100 - 356), gd);
            level.things[1].animal = -1;
            level.things[1].sloooow = true;
            level.size.X += 400;
            level.size.Y += 180;
            foreach (Credit cr in credits)
            {
                Thing[] letters = cr.CreateThings(gd);
                foreach (Thing t in letters)
                {
                    // Shifts every letter by (200, 50) from where Credit placed it.
                    t.pos.X += 200;
                    t.pos.Y += 50;
                    t.animal = -1;
                    level.things = ObjectHandler.AddObject<Thing>(level.things, t);
                }
            }
            // The floor is a strip from y 800 to 880 in material 2, then a second block from 880
            // to the level bottom in material 0. Both span the full widened width.
            float top = 800;
            float bottom = top + 80;
            float left = 0;
            float right = level.size.X;

            Line[] lines = new Line[4];
            // The four edges run corner to corner around the rectangle, each starting where the
            // previous one ended.
            lines[0] = new StraightLine(new Vector2(left, top), new Vector2(right, top));
            lines[1] = new StraightLine(new Vector2(right, top), new Vector2(right, bottom));
            lines[2] = new StraightLine(new Vector2(right, bottom), new Vector2(left, bottom));
            lines[3] = new StraightLine(new Vector2(left, bottom), new Vector2(left, top));
            Polygon p = new Polygon(lines, gd, ObjectHandler.materials[2]);
            level.polys = ObjectHandler.AddObject<Polygon>(level.polys, p);
            top = bottom;
            bottom = level.size.Y;
            lines = new Line[4];
            lines[0] = new StraightLine(new Vector2(left, top), new Vector2(right, top));
            lines[1] = new StraightLine(new Vector2(right, top), new Vector2(right, bottom));
            lines[2] = new StraightLine(new Vector2(right, bottom), new Vector2(left, bottom));
            lines[3] = new StraightLine(new Vector2(left, bottom), new Vector2(left, top));
            p = new Polygon(lines, gd, ObjectHandler.materials[0]);
            level.polys = ObjectHandler.AddObject<Polygon>(level.polys, p);
        }
    }
}
