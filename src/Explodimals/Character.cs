/*
 * Holds a face built from indices into the FaceDesigner part tables, plus a tint colour and
 * per-part offsets, and renders it to textures. The constructors fill the indices in one of three
 * ways: at random, from the saved face file, or from an Animal with a jittered colour. MakeFace
 * reads those indices and offsets to build the part textures, a base texture of tinted face and
 * ears, and bigface with every part composited. FromFile and ToFile share a two-line text format.
 * Update drives the blink and mouth countdowns once per frame.
 */
using System;
using System.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;

namespace Explodimals
{
    class Character
    {
        //Face type information
        public int face;
        public int mouth;
        public int nose;
        public int eyes;
        public int ears;
        public int hat;
        public int extra;

        public Vector2 mouthPos;
        public Vector2 nosePos;
        public Vector2 eyesPos;
        public Vector2 earsPos;
        public Vector2 hatPos;
        public Vector2 extraPos;

        /// <summary>
        /// Tint applied to the face, nose and ears when drawing; the other parts keep their own
        /// colours.
        /// </summary>
        public Color col;

        //Texture of the face
        public Texture2D t;

        //Sub textures of the full face (these will be set up in a moment isn't this sooooo fluid!)
        public Texture2D[] mouthTex;
        public Texture2D eyesOpen;
        public Texture2D eyesClosed;
        public Texture2D noseTex;
        public Texture2D extraTex;
        public Texture2D hatTex;

        Random r;

        //Mouth info
        public int mouthType;
        /// <summary>
        /// Counts down in Update to -2 and is then re-armed at random; see Update.
        /// </summary>
        public int blinking = 1;

        bool random;

        public Texture2D bigface;

        bool isPlayer;

        /// <summary>
        /// Random face; the rnd argument is replaced by Game1.rnd as soon as RandomFromRange runs,
        /// so every draw comes from that shared generator.
        /// </summary>
        public Character(GraphicsDevice gd, Random rnd, int max)
        {
            isPlayer = true;
            r = rnd;
            //Create random face parts bordered by max
            CreateRandom(gd, max);

            //Calculate face texture
            t = MakeFace(gd);
        }

        /// <summary>
        /// Loads the saved face; any exception from reading or parsing falls back to a random face
        /// with part indices below 5. setting is not read.
        /// </summary>
        public Character(GraphicsDevice gd, int setting)
        {
            isPlayer = true;
            try
            {
                FromFile();
            }
            catch
            {
                CreateRandom(gd, 5);
            }
            t = MakeFace(gd);
        }

        public Character(Animal a)
        {
            // With isPlayer false, MakeFace below builds no textures and returns null.
            isPlayer = false;
            face = a.face;
            mouth = a.mouth;
            nose = a.nose;
            eyes = a.eyes;
            ears = a.ears;
            hat = a.hat;
            extra = a.extra;
            Random r = Game1.rnd;
            int fa = 20;
            // One shared shift fa in [-20, 20) is added to every channel, plus a per-channel
            // offset in [-5, 5); e.g. R 250 with fa 10 and offset 3 gives 263, clamped to 255.
            int fb = 5;
            fa = r.Next(-fa, fa);
            int fr = a.col.R + fa + r.Next(-fb, fb);
            int fg = a.col.G + fa + r.Next(-fb, fb);
            int fib = a.col.B + fa + r.Next(-fb, fb);
            if (fr < 0)
                fr = 0;
            if (fr > 255)
                fr = 255;
            if (fg < 0)
                fg = 0;
            if (fg > 255)
                fg = 255;
            if (fib < 0)
                fib = 0;
            if (fib > 255)
                fib = 255;
            col = new Color((byte)fr, (byte)fg, (byte)fib);
            t = MakeFace(FaceDesigner.gd);
        }

        //blank thing
        public Character()
        {
            isPlayer = true;
            try
            {
                FromFile();
            }
            catch
            {
                face = -1;
            }
        }

        public int RandomFromRange(int max)
        {
            // Also points r at Game1.rnd, which CreateRandom relies on for the colour draws; the
            // result is 0 to max-1.
            r = Game1.rnd;
            return r.Next(0, max);
        }

        public void CreateRandom(GraphicsDevice gd, int max)
        {
            face = RandomFromRange(max);
            mouth = RandomFromRange(max);
            nose = RandomFromRange(max);
            eyes = RandomFromRange(max);
            ears = RandomFromRange(max);
            hat = RandomFromRange(max);
            extra = RandomFromRange(max);
            // r.Next(255) yields 0 to 254 per channel.
            byte red = (byte)r.Next(255);
            byte blue = (byte)r.Next(255);
            byte green = (byte)r.Next(255);
            col = new Color(red, green, blue);

        }

        public Texture2D MoveTex(Texture2D t, Vector2 pos, GraphicsDevice gd)
        {
            // A zero offset returns the source texture itself, with no new render target.
            if (pos.Equals(Vector2.Zero))
                return t;
            float val = t.Width;
            // A square target the width of the source; parts are assumed square, and pixels
            // shifted past the edge are cut off. For a 256-wide part with pos (10, -5), its centre
            // lands at (138, 123).
            RenderTarget2D rt = new RenderTarget2D(gd, (int)val, (int)val);
            gd.SetRenderTarget(rt);
            gd.Clear(Color.Transparent);
            SpriteBatch sb = new SpriteBatch(gd);
            sb.Begin();
            sb.Draw(t, new Vector2(val / 2, val / 2) + pos, null, Color.White, 0, new Vector2(val / 2, val / 2), 1, SpriteEffects.None, 1);
            sb.End();
            sb.Dispose();
            gd.SetRenderTarget(null);
            return rt;
        }

        public Texture2D MakeFace(GraphicsDevice gd)
        {
            if (isPlayer)
            {
                mouthTex = new Texture2D[2];
                mouthTex[0] = MoveTex(FaceDesigner.mouths[mouth].tex, mouthPos, gd);
                mouthTex[1] = MoveTex(FaceDesigner.mouths2[mouth].tex, mouthPos, gd);
                isPlayer = true;
                eyesOpen = MoveTex(FaceDesigner.eyes[eyes].tex, eyesPos, gd);
                eyesClosed = MoveTex(FaceDesigner.eyes2[eyes].tex, eyesPos, gd);
                noseTex = MoveTex(FaceDesigner.noses[nose].tex, nosePos, gd);
                extraTex = MoveTex(FaceDesigner.extras[extra].tex, extraPos, gd);
                hatTex = MoveTex(FaceDesigner.hats[hat].tex, hatPos, gd);
                // The canvas size comes from the first mouth texture.
                float val = mouthTex[0].Width;
                RenderTarget2D rt = new RenderTarget2D(gd, (int)val, (int)val);
                gd.SetRenderTarget(rt);
                gd.Clear(Color.Transparent);
                SpriteBatch sb = new SpriteBatch(gd);
                sb.Begin();
                // The base face holds only the tinted face and ears; the other parts stay as
                // separate textures in the fields above.
                sb.Draw(FaceDesigner.faces[face].tex, new Vector2(val / 2, val / 2), null, col, 0, new Vector2(val / 2, val / 2), 1,
                     SpriteEffects.None, 1);
                sb.Draw(FaceDesigner.ears[ears].tex, new Vector2(val / 2, val / 2) + earsPos, null, col, 0,
                     new Vector2(val / 2, val / 2), 1, SpriteEffects.None, 1);
                sb.End();
                sb.Dispose();
                gd.SetRenderTarget(null);
                Texture2D f = rt;
                //bigface
                RenderTarget2D rt2 = new RenderTarget2D(gd, (int)val, (int)val);
                gd.SetRenderTarget(rt2);
                gd.Clear(Color.Transparent);
                sb = new SpriteBatch(gd);
                sb.Begin();
                sb.Draw(FaceDesigner.faces[face].tex, new Vector2(val / 2, val / 2), null, col, 0, new Vector2(val / 2, val / 2), 1,
                SpriteEffects.None, 1);
                sb.Draw(FaceDesigner.mouths2[mouth].tex, new Vector2(val / 2, val / 2) + mouthPos, null, Color.White, 0, new Vector2(val / 2, val / 2), 1, SpriteEffects.None, 1);
                sb.Draw(FaceDesigner.noses[nose].tex, new Vector2(val / 2, val / 2) + nosePos, null, col, 0, new Vector2(val / 2, val / 2), 1, SpriteEffects.None, 1);
                sb.Draw(FaceDesigner.eyes[eyes].tex, new Vector2(val / 2, val / 2) + eyesPos, null, Color.White, 0, new Vector2(val / 2, val / 2), 1, SpriteEffects.None, 1);
                sb.Draw(FaceDesigner.ears[ears].tex, new Vector2(val / 2, val / 2) + earsPos, null, col, 0, new Vector2(val / 2, val / 2), 1, SpriteEffects.None, 1);
                sb.Draw(FaceDesigner.hats[hat].tex, new Vector2(val / 2, val / 2) + hatPos, null, Color.White, 0, new Vector2(val / 2, val / 2), 1, SpriteEffects.None, 1);
                sb.Draw(FaceDesigner.extras[extra].tex, new Vector2(val / 2, val / 2) + extraPos, null, Color.White, 0, new Vector2(val / 2, val / 2), 1, SpriteEffects.None, 1);
                sb.End();
                sb.Dispose();
                gd.SetRenderTarget(null);
                bigface = rt2;
                // Returns the base face; bigface and the part textures are left in fields.
                return f;
            }
            else
            {
                return null;
            }
        }

        //Load this face from a text file!
        public void FromFile()
        {
            // Line one holds ten ';'-separated integers: seven part indices, then R, G, B.
            // RemoveEmptyEntries drops the empty entry after the trailing ';'. Fewer values throw
            // IndexOutOfRangeException, which the constructors catch.
            FileStuff f = new FileStuff("face");
            string line = f.ReadLine();
            string[] sline = line.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
            //face
            int[] asline = new int[sline.Length];
            for (int i = 0; i < asline.Length; i++)
            {
                asline[i] = int.Parse(sline[i]);
            }
            face = asline[0];
            mouth = asline[1];
            nose = asline[2];
            eyes = asline[3];
            ears = asline[4];
            hat = asline[5];
            extra = asline[6];
            byte r=(byte)asline[7];
            byte g=(byte)asline[8];
            byte b = (byte)asline[9];
            col = new Color(r, g, b);

            //positions
            line = f.ReadLine();
            // Line two holds six "x,y" pairs parsed with the invariant culture, so '.' is the
            // decimal point. There is no RemoveEmptyEntries here, so a trailing ';' would make an
            // empty entry and throw.
            sline = line.Split(';');
            Vector2[] avecs = new Vector2[sline.Length];
            for (int i = 0; i < avecs.Length; i++)
            {
                string[] m = sline[i].Split(',');
                avecs[i] = new Vector2(float.Parse(m[0], System.Globalization.CultureInfo.InvariantCulture),
                    float.Parse(m[1], System.Globalization.CultureInfo.InvariantCulture));
            }
            mouthPos = avecs[0];
            nosePos = avecs[1];
            eyesPos = avecs[2];
            earsPos = avecs[3];
            hatPos = avecs[4];
            extraPos = avecs[5];
            // Close is only reached when both lines parse.
            f.Close();
        }

        //Write this face to file!
        public void ToFile()
        {
            //open the face file
            FileStuff f = new FileStuff("face");
            //Write the parts of the face to the first line
            string s = "";
            s = face + ";"
            + mouth + ";"
            + nose + ";"
            + eyes + ";"
            + ears + ";"
            + hat + ";"
            + extra + ";";
            // The colour follows the indices with a trailing ';', matching the split with
            // RemoveEmptyEntries in FromFile.
            s += col.R + ";" + col.G + ";" + col.B + ";";
            f.WriteLine(s);
            //The face position of the face parts, for flexibility
            System.Globalization.CultureInfo inv = System.Globalization.CultureInfo.InvariantCulture;
            // No trailing ';' here, because FromFile splits this line without removing empty
            // entries.
            s = mouthPos.X.ToString(inv) + "," + mouthPos.Y.ToString(inv) + ";"
            + nosePos.X.ToString(inv) + "," + nosePos.Y.ToString(inv) + ";"
            + eyesPos.X.ToString(inv) + "," + eyesPos.Y.ToString(inv) + ";"
            + earsPos.X.ToString(inv) + "," + earsPos.Y.ToString(inv) + ";"
            + hatPos.X.ToString(inv) + "," + hatPos.Y.ToString(inv) + ";"
            + extraPos.X.ToString(inv) + "," + extraPos.Y.ToString(inv);
            f.WriteLine(s);
            //close the face file
            f.Close();
        }

        /// <summary>
        /// Returns true only on the call where a mouth animation starts.
        /// </summary>
        public bool Update(bool mouth)
        {
            bool r=false;
            // blinking falls each call until it reaches -2. After that, each call has a 1 in 4
            // chance to reset it to a value from 50 to 149.
            if (blinking > -2)
            {
                blinking--;
            }
            else
            {
                if (Game1.rnd.Next(4) == 2)
                    blinking = Game1.rnd.Next(50, 150);
            }
            // The bool argument, not the mouth index field, gates the mouth animation.
            if (mouth)
            {
                if (mouthType == 0)
                {
                    // 1 in 320 chance per idle call; the animation then lasts 10 to 24 calls.
                    if (Game1.rnd.Next(320) == 1)
                    {
                        r = true;
                        mouthType = Game1.rnd.Next(10, 25);
                    }
                }
                else
                {
                    mouthType--;
                }
            }
            return r;
        }

        public void Draw(Render3D r)
        {
        }
    }

}
