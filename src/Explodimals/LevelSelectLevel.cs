/*
 * One entry on the level select screen, drawn as two stacked textures. The states of all entries
 * are saved and loaded as one comma-separated line through FileStuff. While state is 1 the upper
 * texture bobs; otherwise it stays still. CheckStatus fills the states from the saved line and
 * returns the highest setting among entries with a positive state. If loading fails, it falls back
 * to only the first entry having state 1.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Explodimals
{
    class LevelSelectLevel
    {
        public Vector2 pos;
        public int state;
        public int setting;

        /// <summary>
        /// Subtracted from the second texture's Y. While state is 1 it moves one step per Draw
        /// between -16 and 1 and turns around at each end.
        /// </summary>
        public int texPos;
        public bool Up;

        public LevelSelectLevel(int s, float x, float y)
        {
            setting = s;
            pos = new Vector2(x, y);
            state = 0;
        }

        public void Draw(Render3D r, Texture2D tex, Texture2D tex2, int offset)
        {
            // The bobbing advances inside Draw, so its speed depends on how often Draw is called.
            if (state == 1)
            {
                if (Up)
                {
                    texPos--;
                    if (texPos < -15)
                        Up = false;
                }
                else
                {
                    texPos++;
                    if (texPos > 0)
                        Up = true;
                }
            }
            else
                texPos = 0;

            r.AddTex(tex, 5, new Vector2(pos.X + offset, pos.Y), 1);
            r.AddTex(tex2, 10, new Vector2(pos.X + offset, pos.Y - texPos), 1);
        }

        public static int CheckStatus(LevelSelectLevel[] lsl)
        {
            int completed;

            // Any error sends control to the defaults. Examples: no saved data, in which case
            // ReadLine returns "" and int.Parse throws, or more saved values than entries.
            try
            {
                FileStuff file = new FileStuff("level status");
                string s = file.ReadLine();
                completed = 0;
                string[] strings = s.Split(',');
                for (int k = 0; k < strings.Length; k++)
                {
                    lsl[k].state = int.Parse(strings[k]);
                    // Keeps the highest setting among entries with a positive state; for example,
                    // states "2,1,0" with settings 1,2,3 give 2.
                    if (lsl[k].state > 0 && lsl[k].setting > completed)
                    {
                        completed = lsl[k].setting;
                    }
                }
                file.Close();
            }
            catch
            {
                // Default: only the first level is open.
                lsl[0].state = 1;
                for (int i = 1; i < lsl.Length; i++)
                {
                    lsl[i].state = 0;
                }
                completed = 0;
            }

            return completed;
        }

        /// <summary>
        /// Writes all states as one line, such as "2,1,0", replacing the saved file. Nothing is
        /// stored in trial mode, because FileStuff ignores writes there.
        /// </summary>
        public static void SaveStatus(LevelSelectLevel[] lsl)
        {
            FileStuff file = new FileStuff("level status");
            string s = lsl[0].state.ToString();
            for (int j = 1; j < lsl.Length; j++)
                s += "," + lsl[j].state.ToString();
            file.WriteLine(s);
            file.Close();
        }
    }
}
