/*
 * Holds a set of background layers and passes offset and draw calls to each one in array order.
 * layers has to be assigned before SetOffset or Draw is called.
 */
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
    class Setting
    {
        public bgLayer[] layers;
        string name;

        int defaultMaterial;

        public Setting(string n)
        {
            name = n;

        }

        public void SetOffset(Vector2 levelSize)
        {
            foreach (bgLayer b in layers)
            {
                b.SetOffset(levelSize);

            }
        }


        public void Draw(Render3D r, Vector2 scroll, Vector2 levSize, bool upsideDown)
        {

            foreach (bgLayer b in layers)
            {
                Vector2 s = scroll;


                // Stealth mode is checked inside the loop, so Draw returns before the first layer
                // and nothing is drawn.
                if (Game1.stealthMode)
                    return;

                b.Draw(r, s, upsideDown);

            }


        }







    }
}
