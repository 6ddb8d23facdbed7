/*
 * Holds the 3D render mode, the separation value and the sound and music volumes. The constructor
 * loads them from the "Options" store, and Save writes them back. Values are kept one per line in
 * a fixed order, and floats use the invariant culture so the text parses the same under any
 * locale.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Explodimals
{
    class Options
    {
        public int r3dType;
        public float seperation;
        public float soundVol;
        public float musVol;

        public Options()
        {
            Load();
        }

        /// <summary>
        /// Copies the current renderer and audio settings into the fields before writing, so after
        /// a save the fields match the stored text.
        /// </summary>
        public void Save(Render3D r, Audio a)
        {
            r3dType = r.mode;
            seperation = r.separation;
            soundVol = a.soundVolume;
            musVol = a.musicVolume;

            FileStuff f = new FileStuff("Options");
            // Load reads these four lines back in this exact order.
            f.WriteLine(r3dType.ToString());
            f.WriteLine(seperation.ToString(System.Globalization.CultureInfo.InvariantCulture));
            f.WriteLine(soundVol.ToString(System.Globalization.CultureInfo.InvariantCulture));
            f.WriteLine(musVol.ToString(System.Globalization.CultureInfo.InvariantCulture));
            f.Close();
        }

        /// <summary>
        /// Any failure while opening or parsing, such as a missing store, a short file or bad text,
        /// resets all four fields to the defaults below, including fields that had already been
        /// read.
        /// </summary>
        public void Load()
        {
            try
            {
                FileStuff f = new FileStuff("Options");
                r3dType = Int32.Parse(f.ReadLine());
                seperation = float.Parse(f.ReadLine(), System.Globalization.CultureInfo.InvariantCulture);
                soundVol = float.Parse(f.ReadLine(), System.Globalization.CultureInfo.InvariantCulture);
                musVol = float.Parse(f.ReadLine(), System.Globalization.CultureInfo.InvariantCulture);
                f.Close();
            }
            catch
            {
                r3dType = 0;
                seperation = 1.0f;
                soundVol = 0.7f;
                musVol = 0.4f;
            }
        }
    }
}
