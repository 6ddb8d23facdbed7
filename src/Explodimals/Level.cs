/*
 * Holds one level's polygons, things, size, win list and targets, and converts the level to and
 * from a line-based text format. The format is: an optional quoted name line, a size line "x,y", a
 * comma list of integers that may be empty, a "time,bombs" line, one line per polygon, a "--"
 * line, then one line per thing. Stored time is multiplied by 1.5 on load and divided by 1.5 on
 * save. GetInfo reads only the header, FromFile builds the whole level from title content, and
 * ToFile writes a local file after copying the old one aside.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace Explodimals
{
    class Level
    {
        public Polygon[] polys;
        public Thing[] things;
        public Vector2 size;
        GraphicsDevice gd;
        public int setting;
        public float targetTime;
        public int targetBombs;
        public int[] winThings;
        public string name;

        public Level(int i, GraphicsDevice g, bool backup)
        {
            gd = g;
            FromFile(i, backup);
        }
        /// <summary>
        /// Builds a default level the size of the screen, with no polygons, two things, and a
        /// winThings list holding the single value 1.
        /// </summary>
        public Level(GraphicsDevice g)
        {
            size.X = Game1.scrW;
            size.Y = Game1.scrH;
            gd = g;
            polys = new Polygon[0];

            things = new Thing[2];
            things[0] = new Thing(160, new Vector2(192, 578), gd);
            things[1] = new Thing(50, new Vector2(1088, 578), gd);

            winThings = new int[1];
            winThings[0] = 1;
        }

        /// <summary>
        /// Polygons and things are copied one by one, but winThings is shared by reference, so
        /// changing its elements affects both levels.
        /// </summary>
        public Level Copy()
        {
            Level l = new Level(gd);
            l.polys = new Polygon[polys.Length];
            for (int i = 0; i < polys.Length; i++)
            {
                l.polys[i] = polys[i].Copy();
            }
            l.things = new Thing[things.Length];
            for (int j = 0; j < things.Length; j++)
            {
                l.things[j] = things[j].Copy();
            }
            l.size = size;
            l.setting = setting;
            l.targetTime = targetTime;
            l.targetBombs = targetBombs;
            l.winThings = winThings;
            l.name = name;
            return l;
        }

        private Polygon[] CreateEdgePolys(GraphicsDevice g)
        {
            return new Polygon[0];
        }

        /// <summary>
        /// Invariant culture keeps '.' as the decimal mark, so the ',' between X and Y stays
        /// unambiguous; for example, (1.5, 2) becomes "1.5,2".
        /// </summary>
        public static string Vector2ToString(Vector2 v)
        {
            return (v.X.ToString(System.Globalization.CultureInfo.InvariantCulture) + "," + v.Y.ToString(System.Globalization.CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// Reads only the header lines. Any failure, such as a missing asset or a short file, gives
        /// a fallback name and leaves the counts at zero or at whatever was parsed before the
        /// error.
        /// </summary>
        public static LevelInfo GetInfo(int l)
        {
            LevelInfo info = new LevelInfo();

            try
            {
                Stream stream = TitleContainer.OpenStream("level" + l.ToString());
                StreamReader sr = new StreamReader(stream);
                string s = sr.ReadLine();
                // A leading quote marks a name line. Its first and last characters are stripped,
                // so "Hill" becomes Hill.
                if (s[0].Equals('"'))
                {
                    info.name = s;
                    info.name = info.name.Remove(0, 1);
                    info.name = info.name.Remove(info.name.Length - 1);
                    s = sr.ReadLine();
                }
                else
                {
                    info.name = "level " + l.ToString();
                }

                // In both branches the size line has already been read, so this line is the comma
                // list. Its entry count is reported as cakes: "0,3" gives 2, and an empty line
                // gives 0.
                s = sr.ReadLine();
                string[] strings = s.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                info.cakes = strings.Length;

                s = sr.ReadLine();
                strings = s.Split(',');
                info.time = int.Parse(strings[0]);
                // Uses the same 1.5 scaling as FromFile; for example, a stored 20 is shown as 30.
                info.time = (int)(info.time * 1.5f);
                info.bombs = int.Parse(strings[1]);

                sr.Close();
                stream.Close();
            }
            catch
            {
                info.name = "New Level " + l.ToString();
            }

            return info;
        }

        public void FromFile(int l, bool backup)
        {
            string[] strings;

            Stream stream = TitleContainer.OpenStream("level" + l.ToString());
            StreamReader sr = new StreamReader(stream);
            string s = sr.ReadLine();

            // Unlike GetInfo, this keeps the quotes in name, and ToFile writes it back as is, so
            // the name survives a save.
            if (s[0].Equals('"'))
            {
                name = s;
                s = sr.ReadLine();
            }

            strings = s.Split(',');
            size = new Vector2(float.Parse(strings[0],System.Globalization.CultureInfo.InvariantCulture), float.Parse(strings[1],System.Globalization.CultureInfo.InvariantCulture));

            s = sr.ReadLine();
            // An empty line means no entries. Splitting it would give one empty string, and
            // int.Parse would throw on it.
            if (!s.Equals(""))
            {
                strings = s.Split(',');
                winThings = new int[strings.Length];
                for (int i = 0; i < strings.Length; i++)
                {
                    winThings[i] = int.Parse(strings[i]);
                }
            }
            else
            {
                winThings = new int[] { };
            }

            s = sr.ReadLine();
            strings = s.Split(',');
            targetTime = int.Parse(strings[0]);
            // The cast truncates: a stored 7 gives 10.5, which becomes 10.
            targetTime = (int)(targetTime * 1.5f);
            targetBombs = int.Parse(strings[1]);

            s = sr.ReadToEnd();
            string[] lines;
            // Splitting at "--" leaves the polygon text in the first part and the thing text in
            // the second.
            strings = s.Split(new string[] { "--" }, StringSplitOptions.None);
            string s1 = strings[0];
            lines = s1.Split(new string[]{System.Environment.NewLine},StringSplitOptions.None);

            // Lines are split on Environment.NewLine, so the file must use the platform's line
            // ending. The polygon block ends with a newline before "--", so its last entry is
            // empty and is dropped by Length-1; for example, "a\r\nb\r\n" gives a, b and "", which
            // makes 2 polygons.
            polys = new Polygon[lines.Length-1];
            for (int i = 0; i < lines.Length-1; i++)
            {
                polys[i] = new Polygon(lines[i], gd);
            }
            string s2 = strings[1];
            lines = s2.Split(new string[] { System.Environment.NewLine }, StringSplitOptions.None);

            // The thing block starts with the newline after "--" and ends with a trailing newline,
            // so its first and last entries are empty. For example, two things split into four
            // entries and fill indices 0 and 1.
            things = new Thing[lines.Length-2];
            for (int i = 1; i < lines.Length-1; i++)
            {
                things[i-1] = new Thing(lines[i], gd);
            }

            sr.Close();
            stream.Close();
        }

        /// <summary>
        /// Copies the local level file to the same name with _OLD appended, overwriting any earlier
        /// copy. Opening with FileMode.Open throws if the file does not exist.
        /// </summary>
        public void backup(int i)
        {
            FileStream stream = new FileStream("level" + i.ToString(), FileMode.Open);
            StreamReader sr = new StreamReader(stream);
            string contents = sr.ReadToEnd();
            sr.Close();
            stream.Close();

            stream = new FileStream("level" + i.ToString() + "_OLD", FileMode.Create);
            StreamWriter sw = new StreamWriter(stream);
            sw.Write(contents);
            sw.Close();
            stream.Close();
        }

        public void ToFile(int i)
        {
            // A failed backup, such as on the first save of a level, is ignored so the save still
            // goes ahead.
            try
            {
                backup(i);
            }
            catch { }

            foreach (Polygon p in polys)
            {
                // Non-empty polygons that report InsideOut are reversed before they are written.
                if (p.lines.Length > 0 && p.InsideOut())
                    p.Reverse();
            }

            // FileMode.Create creates the file or truncates it, so the whole level is replaced.
            FileStream stream = new FileStream("level" + i.ToString(), FileMode.Create);
            StreamWriter sw = new StreamWriter(stream);

            if (name != null)
                sw.WriteLine(name);
            sw.WriteLine(Vector2ToString(size));
            string s = "";
            // Builds the same comma list that FromFile parses. With no entries the line is empty,
            // which FromFile reads back as an empty array.
            if (winThings.Length > 0)
                s = winThings[0].ToString();
            for (int j = 1; j < winThings.Length; j++)
                s += ("," + winThings[j].ToString());
            sw.WriteLine(s);

            // Undoes the load scaling with rounding: 10 / 1.5 = 6.67 rounds to 7, the stored value
            // that loaded as 10.
            s = ((int)Math.Round(targetTime / 1.5f)).ToString() + "," + targetBombs.ToString();
            sw.WriteLine(s);

            foreach (Polygon p in polys)
            {
                if (p.lines.Length > 0)
                    sw.WriteLine(p.ToString());
            }

            // The separator FromFile splits on; the thing lines follow it.
            sw.WriteLine("--");

            foreach (Thing t in things)
                sw.WriteLine(t.ToString());

            sw.Close();
            stream.Close();
        }

        /// <summary>
        /// Shifts every line's endpoints, every arc centre and every thing position by v.
        /// </summary>
        public void Move(Vector2 v)
        {
            for (int j = 0; j < polys.Length; j++)
            {
                foreach (Line l in polys[j].lines)
                {
                    l.start += v;
                    l.end += v;
                    // Matches on the runtime type name, so only a class named exactly Arc gets its
                    // centre moved.
                    if (l.GetType().Name == "Arc")
                    {
                        ((Arc)l).centre += v;
                    }
                }

                // Each polygon is rebuilt from its own text form after the shift, so anything
                // Polygon derives from its lines is recalculated before PrepareTex runs on the new
                // object.
                string s = polys[j].ToString();
                polys[j] = new Polygon(s, gd);
                polys[j].PrepareTex();
            }
            foreach (Thing t in things)
            {
                t.pos += v;
            }
        }

        public void ChangeSize(Vector2 s)
        {
            size = s;
            Polygon[] edge = CreateEdgePolys(gd);
            for (int i = 0; i < edge.Length; i++)
            {
                // Replaces the first edge.Length polygons in place. If polys is shorter, the index
                // error is caught and the new polygon goes to ObjectHandler.AddObject instead.
                try
                {
                    ObjectHandler.ReplaceObject(polys[i], edge[i]);
                    polys[i] = edge[i];
                }
                catch
                {
                    ObjectHandler.AddObject(edge[i]);
                }
            }
        }
    }
    /// <summary>
    /// Header summary returned by GetInfo. time already includes the 1.5 scaling, and cakes is the
    /// number of entries in the comma list.
    /// </summary>
    class LevelInfo
    {
        public string name;
        public int cakes;
        public int time;
        public int bombs;
    }
}
