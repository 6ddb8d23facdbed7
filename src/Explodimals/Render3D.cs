/*
 * Collects textures and text for one frame in a draw list sorted by depth, then draws that list in
 * a plain, side-by-side or anaglyph stereo mode. Each add call wraps its arguments in a Tex3D or
 * String3D and inserts it into tex in ascending depth order. Draw renders the list into a new
 * render target of Game1.scrW by Game1.scrH (one per eye for side-by-side), draws that target to
 * the back buffer, optionally scaled by upscale, and then empties the list. Items must therefore
 * be added again before every Draw. DrawLastFrame redraws the targets kept from the previous Draw
 * without rendering the list.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.Storage;
using System.Linq;
namespace Explodimals
{
    public class Render3D
    {
        /// <summary>
        /// Draw clears the list even for a mode outside 0 to 3, but draws nothing for it. Modes 2
        /// and 3 differ only in the col value the shader gets for the right-eye copy.
        /// </summary>
        public int mode; //0-plain, 1-side by side, 2(3)-anaglyph
        /// <summary>
        /// Passed to LeftEyePos and RightEyePos; the anaglyph modes pass half of it.
        /// </summary>
        public float separation = 1f; //1 normal

        /// <summary>
        /// Draw list kept in ascending depth order by the add methods. Default SpriteBatch.Begin
        /// draws in call order, so items with lower depth are covered by items with higher depth.
        /// </summary>
        Tex3D[] tex;
        /// <summary>
        /// Handed to the String3D constructors; Draw and DrawLastFrame use their own gd parameter
        /// instead.
        /// </summary>
        GraphicsDevice gd;
        bool lr;

        /// <summary>
        /// Render targets from the last Draw: tx0 for plain, txL and txR for the two eyes, txC for
        /// anaglyph. They stay alive so DrawLastFrame can reuse them, and are disposed at the start
        /// of the next Draw.
        /// </summary>
        Texture2D tx0, txL, txR, txC;

        /// <summary>
        /// Ratio of output size (scrW2, scrH2) to render size (scrW, scrH); for example 640 by 360
        /// rendered into 1280 by 720 gives (2, 2). Draw recomputes it on each call because
        /// side-by-side mode halves its X.
        /// </summary>
        Vector2 upscale;
        public Render3D(GraphicsDevice gd)
        {
            tex = new Tex3D[0];
            this.gd = gd;
            upscale = new Vector2((float)Game1.scrW2 / Game1.scrW, (float)Game1.scrH2 / Game1.scrH);
        }
        /// <summary>
        /// A null texture is ignored. The new item goes after every item of equal or lower depth,
        /// so items of equal depth keep their add order and the later one draws on top. Example:
        /// depths [1, 3, 5] plus a new 3 copies 1 and 3 (k = 2), stops at 5, and gives [1, 3, new
        /// 3, 5]. Each add allocates an array one longer than before.
        /// </summary>
        public void AddTex(Texture2D t, float d, Vector2 p, float s, Color c, float a, float r, Vector2 o)
        {
            if (t == null)
            {
                return;
            }
            Tex3D txtr = new Tex3D(t, d, p, s, c, a, r, o);
            Tex3D[] buffer = new Tex3D[tex.Length + 1];
            int k = 0;
            // The list is sorted, so the first deeper item marks where everything after it is
            // deeper too; k is then the insertion index.
            for (int i = 0; i < tex.Length; i++)
            {
                if (tex[i].depth > d)
                {
                    break;
                }
                k++;
                buffer[i] = tex[i];
            }
            buffer[k] = txtr;
            // Shifts the remaining deeper items one slot right to make room at k.
            for (int i = k; i < tex.Length; i++)
            {
                buffer[i + 1] = tex[i];
            }
            tex = buffer;

        }
        /// <summary>
        /// Same ordered insertion as the float-scale overload, with a separate X and Y scale.
        /// </summary>
        public void AddTex(Texture2D t, float d, Vector2 p, Vector2 s, Color c, float a, float r, Vector2 o)
        {
            if (t == null)
            {
                return;
            }
            Tex3D txtr = new Tex3D(t, d, p, s, c, a, r, o);
            Tex3D[] buffer = new Tex3D[tex.Length + 1];
            int k = 0;
            for (int i = 0; i < tex.Length; i++)
            {
                if (tex[i].depth > d)
                {
                    break;
                }
                k++;
                buffer[i] = tex[i];
            }
            buffer[k] = txtr;
            for (int i = k; i < tex.Length; i++)
            {
                buffer[i + 1] = tex[i];
            }
            tex = buffer;

        }
        /// <summary>
        /// Same ordered insertion, with the Tex3D constructor that takes only cent beyond texture,
        /// depth and position.
        /// </summary>
        public void AddTex(Texture2D t, float d, Vector2 p, int cent)
        {
            if (t == null)
            {
                return;
            }
            Tex3D txtr = new Tex3D(t, d, p, cent);
            Tex3D[] buffer = new Tex3D[tex.Length + 1];
            int k = 0;
            for (int i = 0; i < tex.Length; i++)
            {
                if (tex[i].depth > d)
                {
                    break;
                }
                k++;
                buffer[i] = tex[i];
            }
            buffer[k] = txtr;
            for (int i = k; i < tex.Length; i++)
            {
                buffer[i + 1] = tex[i];
            }
            tex = buffer;
        }
        /// <summary>
        /// Same ordered insertion, with only texture, depth and position.
        /// </summary>
        public void AddTex(Texture2D t, float d, Vector2 p)
        {
            if (t == null)
            {
                return;
            }
            Tex3D txtr = new Tex3D(t, d, p);
            Tex3D[] buffer = new Tex3D[tex.Length + 1];
            int k = 0;
            for (int i = 0; i < tex.Length; i++)
            {
                if (tex[i].depth > d)
                {
                    break;
                }
                k++;
                buffer[i] = tex[i];
            }
            buffer[k] = txtr;
            for (int i = k; i < tex.Length; i++)
            {
                buffer[i + 1] = tex[i];
            }
            tex = buffer;
        }
        /// <summary>
        /// Same ordered insertion as the float-scale overload, also passing scr to the constructor.
        /// </summary>
        public void AddTex(Texture2D t, float d, Vector2 p, float s, Color c, float a, float r, Vector2 o, bool scr)
        {
            if (t == null)
            {
                return;
            }
            Tex3D txtr = new Tex3D(t, d, p, s, c, a, r, o, scr);
            Tex3D[] buffer = new Tex3D[tex.Length + 1];
            int k = 0;
            for (int i = 0; i < tex.Length; i++)
            {
                if (tex[i].depth > d)
                {
                    break;
                }
                k++;
                buffer[i] = tex[i];
            }
            buffer[k] = txtr;
            for (int i = k; i < tex.Length; i++)
            {
                buffer[i + 1] = tex[i];
            }
            tex = buffer;
        }
        /// <summary>
        /// Same ordered insertion as the Vector2-scale overload, also passing scr to the
        /// constructor.
        /// </summary>
        public void AddTex(Texture2D t, float d, Vector2 p, Vector2 s, Color c, float a, float r, Vector2 o, bool scr)
        {
            if (t == null)
            {
                return;
            }
            Tex3D txtr = new Tex3D(t, d, p, s, c, a, r, o, scr);
            Tex3D[] buffer = new Tex3D[tex.Length + 1];
            int k = 0;
            for (int i = 0; i < tex.Length; i++)
            {
                if (tex[i].depth > d)
                {
                    break;
                }
                k++;
                buffer[i] = tex[i];
            }
            buffer[k] = txtr;
            for (int i = k; i < tex.Length; i++)
            {
                buffer[i + 1] = tex[i];
            }
            tex = buffer;
        }
        /// <summary>
        /// Same ordered insertion, with texture, depth, position and scr.
        /// </summary>
        public void AddTex(Texture2D t, float d, Vector2 p, bool scr)
        {
            if (t == null)
            {
                return;
            }
            Tex3D txtr = new Tex3D(t, d, p, scr);
            Tex3D[] buffer = new Tex3D[tex.Length + 1];
            int k = 0;
            for (int i = 0; i < tex.Length; i++)
            {
                if (tex[i].depth > d)
                {
                    break;
                }
                k++;
                buffer[i] = tex[i];
            }
            buffer[k] = txtr;
            for (int i = k; i < tex.Length; i++)
            {
                buffer[i + 1] = tex[i];
            }
            tex = buffer;
        }
        /// <summary>
        /// Unlike AddTex this has no null check. The String3D gets the stored device, and its tx is
        /// disposed at the end of the next Draw.
        /// </summary>
        public void addString(SpriteFont f, string s, float d, Vector2 p, float sc, Color c)
        {
            Tex3D str = new String3D(f, s, d, p, sc, c, gd);
            Tex3D[] buffer = new Tex3D[tex.Length + 1];
            int k = 0;
            for (int i = 0; i < tex.Length; i++)
            {
                if (tex[i].depth > d)
                {
                    break;
                }
                k++;
                buffer[i] = tex[i];
            }
            buffer[k] = str;
            for (int i = k; i < tex.Length; i++)
            {
                buffer[i + 1] = tex[i];
            }
            tex = buffer;
        }
        /// <summary>
        /// Same ordered insertion of a String3D, passing scr to it.
        /// </summary>
        public void addString(SpriteFont f, string s, float d, Vector2 p, float sc, Color c, bool scr)
        {
            Tex3D str = new String3D(f, s, d, p, sc, c, scr, gd);
            Tex3D[] buffer = new Tex3D[tex.Length + 1];
            int k = 0;
            for (int i = 0; i < tex.Length; i++)
            {
                if (tex[i].depth > d)
                {
                    break;
                }
                k++;
                buffer[i] = tex[i];
            }
            buffer[k] = str;
            for (int i = k; i < tex.Length; i++)
            {
                buffer[i + 1] = tex[i];
            }
            tex = buffer;
        }
        /// <summary>
        /// Same ordered insertion of a String3D, passing r to it.
        /// </summary>
        public void addString(SpriteFont f, string s, float d, Vector2 p, float sc, Color c, float r)
        {
            Tex3D str = new String3D(f, s, d, p, sc, c, r, gd);
            Tex3D[] buffer = new Tex3D[tex.Length + 1];
            int k = 0;
            for (int i = 0; i < tex.Length; i++)
            {
                if (tex[i].depth > d)
                {
                    break;
                }
                k++;
                buffer[i] = tex[i];
            }
            buffer[k] = str;
            for (int i = k; i < tex.Length; i++)
            {
                buffer[i + 1] = tex[i];
            }
            tex = buffer;
        }
        /// <summary>
        /// Places each kept target exactly as the end of Draw does, so it depends on a Draw in the
        /// same mode having run first.
        /// </summary>
        public void DrawLastFrame(SpriteBatch sb, GraphicsDevice gd)
        {
            if (mode == 0)
            {
                if (Game1.upscale)
                {
                    sb.Begin();
                    sb.Draw(tx0, Vector2.Zero, null, Color.White, 0, Vector2.Zero, upscale, SpriteEffects.None, 1);
                    sb.End();
                }
                else
                {
                    sb.Begin();
                    sb.Draw(tx0, Vector2.Zero, null, Color.White, 0, Vector2.Zero, new Vector2(1, 1), SpriteEffects.None, 1);

                    sb.End();
                }
            }
            else if (mode == 1)
            {
                // A fresh ratio is computed here because Draw leaves the upscale field with its X
                // halved after a side-by-side frame.
                Vector2 drawscale = new Vector2((float)Game1.scrW2 / Game1.scrW, (float)Game1.scrH2 / Game1.scrH);
                if (Game1.upscale)
                {
                    // Halving X fits both eyes across the output: with scrW 640 and scrW2 1280, X
                    // goes from 2 to 1, so each eye is 640 wide and the right one starts at 640.
                    drawscale.X /= 2;
                    sb.Begin();
                    sb.Draw(txL, Vector2.Zero, null, Color.White, 0, Vector2.Zero, drawscale, SpriteEffects.None, 1);
                    sb.Draw(txR, new Vector2(Game1.scrW2 / 2, 0), null, Color.White, 0, Vector2.Zero, drawscale, SpriteEffects.None, 1);

                    sb.End();
                }
                else
                {
                    sb.Begin();
                    // Without upscaling, each eye is squeezed to half width at native size, the
                    // right one starting at scrW / 2.
                    sb.Draw(txL, Vector2.Zero, null, Color.White, 0, Vector2.Zero, new Vector2(.5f, 1f), SpriteEffects.None, 1);
                    sb.Draw(txR, new Vector2(Game1.scrW / 2, 0), null, Color.White, 0, Vector2.Zero, new Vector2(.5f, 1), SpriteEffects.None, 1);
                    sb.End();
                }
            }
            else if (mode == 2 || mode == 3)
            {
                if (Game1.upscale)
                {
                    sb.Begin();
                    sb.Draw(txC, Vector2.Zero, null, Color.White, 0, Vector2.Zero, upscale, SpriteEffects.None, 1);
                    sb.End();
                }
                else
                {
                    sb.Begin();
                    sb.Draw(txC, Vector2.Zero, null, Color.White, 0, Vector2.Zero, new Vector2(1f, 1), SpriteEffects.None, 1);
                    sb.End();
                }
            }
        }
        /// <summary>
        /// scr is the scroll offset, subtracted only from items whose scrolls flag is set. Each
        /// call creates new render targets, replaces the kept ones, draws to the back buffer, and
        /// ends with an empty draw list.
        /// </summary>
        public void Draw(SpriteBatch sb, GraphicsDevice gd, Vector2 scr)
        {
            upscale = new Vector2((float)Game1.scrW2 / Game1.scrW, (float)Game1.scrH2 / Game1.scrH);
            // The previous frame's targets are freed before they are replaced.
            foreach (Texture2D t in new[] { tx0, txL, txR, txC })
            {
                if (t != null) t.Dispose();
            }

            // Rounds the scroll offset to whole pixels: 10.4 gives 10 and 10.5 gives 11. Negative
            // values truncate toward zero, so -10.7 + 0.5 = -10.2 gives -10.
            scr.X = (int)(scr.X + .5f);
            scr.Y = (int)(scr.Y + .5f);

            if (mode == 0)
            {
                // Plain mode renders the whole list once at the base resolution.
                RenderTarget2D rt0 = new RenderTarget2D(gd, Game1.scrW, Game1.scrH);
                gd.SetRenderTarget(rt0);
                gd.Clear(Color.Black);
                Vector2 a;
                sb.Begin();
                // Iterates the list in its stored depth order.
                foreach (Tex3D t in tex.OfType<Tex3D>())
                {

                    if (t.scrolls)
                    {
                        a = scr;
                    }
                    else { a = Vector2.Zero; }
                    // Strings are matched by exact type name and drawn through DrawString with
                    // their font, text and scale. Their alpha is not applied in this mode.
                    if (t.GetType().Name == "String3D")
                    {
                        sb.DrawString(((String3D)t).font, ((String3D)t).text, t.pos - a, t.col, 0, Vector2.Zero, ((String3D)t).scale, SpriteEffects.None, 0);

                    }
                    else
                    {
                        // SpriteBatch scale is made positive and mirroring is requested through
                        // SpriteEffects when exactly one axis is negative. Example: (-2, 1)
                        // becomes (2, 1) with FlipHorizontally. Both axes negative, or neither,
                        // passes the scale through unchanged.
                        Vector2 scle = t.scaleV;
                        if (scle.X < 0 && scle.Y > 0)
                        {
                            scle.X *= -1;
                            // Tint is multiplied by alpha, so alpha 0.5 halves every channel of
                            // col.
                            sb.Draw(t.tx, t.pos - a, null, t.col * t.alpha, t.rot, t.origin, scle, SpriteEffects.FlipHorizontally, 0);
                        }
                        else if (scle.Y < 0 && scle.X > 0)
                        {
                            scle.Y *= -1;
                            sb.Draw(t.tx, t.pos - a, null, t.col * t.alpha, t.rot, t.origin, scle, SpriteEffects.FlipVertically, 0);
                        }
                        else
                        {
                            sb.Draw(t.tx, t.pos - a, null, t.col * t.alpha, t.rot, t.origin, t.scaleV, SpriteEffects.None, 0);
                        }

                    }

                }
                sb.End();

                // Returning to the back buffer lets the finished target be drawn as a texture and
                // kept in tx0.
                gd.SetRenderTarget(null);
                tx0 = rt0;
                if (Game1.upscale)
                {
                    sb.Begin();
                    sb.Draw(tx0, Vector2.Zero, null, Color.White, 0, Vector2.Zero, upscale, SpriteEffects.None, 1);
                    sb.End();
                }
                else
                {
                    sb.Begin();
                    sb.Draw(tx0, Vector2.Zero, null, Color.White, 0, Vector2.Zero, new Vector2(1, 1), SpriteEffects.None, 1);
                    sb.End();
                }
            }
            else if (mode == 1)
            {
                // Two full-size targets, one per eye, are squeezed to half width when shown side
                // by side.
                RenderTarget2D rt0 = new RenderTarget2D(gd, Game1.scrW, Game1.scrH);
                RenderTarget2D rt1 = new RenderTarget2D(gd, Game1.scrW, Game1.scrH);
                gd.SetRenderTarget(rt0);
                gd.Clear(Color.Black);
                Vector2 a;
                sb.Begin();
                foreach (Tex3D t in tex.OfType<Tex3D>())
                {

                    if (t.scrolls)
                    {
                        a = scr;
                    }
                    else { a = Vector2.Zero; }
                    if (t.GetType().Name == "String3D")
                    {
                        // Same drawing rules as plain mode, but each position is shifted for the
                        // left eye by separation.
                        sb.DrawString(((String3D)t).font, ((String3D)t).text, t.LeftEyePos(separation) - a, t.col, 0, Vector2.Zero, ((String3D)t).scale, SpriteEffects.None, 0);

                    }
                    else
                    {
                        Vector2 scle = t.scaleV;
                        if (scle.X < 0 && scle.Y > 0)
                        {
                            scle.X *= -1;
                            sb.Draw(t.tx, t.LeftEyePos(separation) - a, null, (t.col * t.alpha), t.rot, t.origin, scle, SpriteEffects.FlipHorizontally, 0);
                        }
                        else if (scle.Y < 0 && scle.X > 0)
                        {
                            scle.Y *= -1;
                            sb.Draw(t.tx, t.LeftEyePos(separation) - a, null, (t.col * t.alpha), t.rot, t.origin, scle, SpriteEffects.FlipVertically, 0);
                        }
                        else
                        {
                            sb.Draw(t.tx, t.LeftEyePos(separation) - a, null, (t.col * t.alpha), t.rot, t.origin, t.scaleV, SpriteEffects.None, 0);
                        }
                    }

                }
                sb.End();

                // Second pass over the same list for the right eye. The layer depth of 1 does not
                // change the order, because the default sort mode draws in call order.
                gd.SetRenderTarget(rt1);
                gd.Clear(Color.Black);

                sb.Begin();
                foreach (Tex3D t in tex.OfType<Tex3D>())
                {
                    if (t.scrolls)
                    {
                        a = scr;
                    }
                    else { a = Vector2.Zero; }
                    if (t.GetType().Name == "String3D")
                        sb.DrawString(((String3D)t).font, ((String3D)t).text, t.RightEyePos(separation) - a, t.col, 0, Vector2.Zero, ((String3D)t).scale, SpriteEffects.None, 1);
                    else
                    {
                        Vector2 scle = t.scaleV;

                        if (scle.X < 0 && scle.Y > 0)
                        {
                            scle.X *= -1;
                            sb.Draw(t.tx, t.RightEyePos(separation) - a, null, t.col * t.alpha, t.rot, t.origin, scle, SpriteEffects.FlipHorizontally, 1);
                        }
                        else if (scle.Y < 0 && scle.X > 0)
                        {
                            scle.Y *= -1;
                            sb.Draw(t.tx, t.RightEyePos(separation) - a, null, t.col * t.alpha, t.rot, t.origin, scle, SpriteEffects.FlipVertically, 1);
                        }
                        else
                        {
                            sb.Draw(t.tx, t.RightEyePos(separation) - a, null, t.col * t.alpha, t.rot, t.origin, t.scaleV, SpriteEffects.None, 1);
                        }

                    }

                }
                sb.End();
                gd.SetRenderTarget(null);
                txL = rt0;
                txR = rt1;
                if (Game1.upscale)
                {
                    // Halving X squeezes each eye into half the output width. The field stays
                    // halved until the next Draw recomputes it.
                    upscale.X /= 2;
                    sb.Begin();
                    sb.Draw(txL, Vector2.Zero, null, Color.White, 0, Vector2.Zero, upscale, SpriteEffects.None, 1);
                    sb.Draw(txR, new Vector2(Game1.scrW2 / 2, 0), null, Color.White, 0, Vector2.Zero, upscale, SpriteEffects.None, 1);

                    sb.End();
                }
                else
                {
                    sb.Begin();
                    // Native size: each eye is scaled to half width and the right one starts at
                    // scrW / 2.
                    sb.Draw(txL, Vector2.Zero, null, Color.White, 0, Vector2.Zero, new Vector2(.5f, 1f), SpriteEffects.None, 1);
                    sb.Draw(txR, new Vector2(Game1.scrW / 2, 0), null, Color.White, 0, Vector2.Zero, new Vector2(.5f, 1), SpriteEffects.None, 1);
                    sb.End();
                }
            }
            else if (mode == 2 || mode == 3)
            {
                // Anaglyph combines both eyes into one target through the Game1.anaglyph shader
                // with non-premultiplied blending. Each item is drawn twice: a right-eye copy with
                // col = mode at 0.9 of its alpha, then a left-eye copy with col = 1 at 0.6 of its
                // alpha.
                RenderTarget2D rt2 = new RenderTarget2D(gd, Game1.scrW, Game1.scrH);
                gd.SetRenderTarget(rt2);
                gd.Clear(Color.Black);
                sb.Begin(SpriteSortMode.Immediate, BlendState.NonPremultiplied, null, null, null, Game1.anaglyph);
                foreach (Tex3D t in tex)
                {
                    Vector2 a;
                    if (t.scrolls)
                    {
                        a = scr;
                    }
                    else { a = Vector2.Zero; }


                    // Both parameters are overwritten in every branch below before any draw.
                    Game1.anaglyph.Parameters["col"].SetValue(0);
                    Game1.anaglyph.Parameters["alpha"].SetValue(t.alpha);
                    if (t.GetType().Name == "String3D")
                    {
                        // Text is drawn from its pre-rendered tx rather than through DrawString,
                        // with no rotation or origin. Its depth is quartered only while the two
                        // eye positions are computed, which makes its eye offset smaller, then
                        // restored.
                        float alf = .9f * t.alpha;
                        float alf2 = .6f * t.alpha;
                        t.depth /= 4;
                        Game1.anaglyph.Parameters["alpha"].SetValue(alf);
                        Game1.anaglyph.Parameters["col"].SetValue(mode);
                        // Here both eyes use half the separation, and the tint is left white
                        // because colour and alpha come from the shader parameters.
                        sb.Draw(t.tx, t.RightEyePos(separation / 2) - a, null, Color.White, 0, Vector2.Zero, ((String3D)t).scale, SpriteEffects.None, 1);
                        Game1.anaglyph.Parameters["alpha"].SetValue(alf2);
                        Game1.anaglyph.Parameters["col"].SetValue(1);
                        sb.Draw(t.tx, t.LeftEyePos(separation / 2) - a, null, Color.White, 0, Vector2.Zero, ((String3D)t).scale, SpriteEffects.None, 1);
                        t.depth *= 4;
                    }
                    else
                    {
                        Vector2 scle = t.scaleV;

                        // Same sign-to-flip handling as the other modes, applied to both eye
                        // copies.
                        if (scle.X < 0 && scle.Y > 0)
                        {
                            scle.X *= -1;
                            float alf = .9f * t.alpha;
                            float alf2 = .6f * t.alpha;
                            Game1.anaglyph.Parameters["alpha"].SetValue(alf);
                            Game1.anaglyph.Parameters["col"].SetValue(mode);
                            sb.Draw(t.tx, t.RightEyePos(separation / 2) - a, null, Color.White, t.rot, t.origin, scle, SpriteEffects.FlipHorizontally, 1);
                            Game1.anaglyph.Parameters["alpha"].SetValue(alf2);
                            Game1.anaglyph.Parameters["col"].SetValue(1);
                            sb.Draw(t.tx, t.LeftEyePos(separation / 2) - a, null, Color.White, t.rot, t.origin, scle, SpriteEffects.FlipHorizontally, 1);

                        }
                        else if (scle.Y < 0 && scle.X > 0)
                        {
                            scle.Y *= -1;
                            float alf = .9f * t.alpha;
                            float alf2 = .6f * t.alpha;
                            Game1.anaglyph.Parameters["alpha"].SetValue(alf);
                            Game1.anaglyph.Parameters["col"].SetValue(mode);
                            sb.Draw(t.tx, t.RightEyePos(separation / 2) - a, null, Color.White, t.rot, t.origin, scle, SpriteEffects.FlipVertically, 1);
                            Game1.anaglyph.Parameters["alpha"].SetValue(alf2);
                            Game1.anaglyph.Parameters["col"].SetValue(1);
                            sb.Draw(t.tx, t.LeftEyePos(separation / 2) - a, null, Color.White, t.rot, t.origin, scle, SpriteEffects.FlipVertically, 1);

                        }
                        else
                        {
                            float alf = .9f * t.alpha;
                            float alf2 = .6f * t.alpha;
                            Game1.anaglyph.Parameters["alpha"].SetValue(alf);
                            Game1.anaglyph.Parameters["col"].SetValue(mode);
                            sb.Draw(t.tx, t.RightEyePos(separation / 2) - a, null, Color.White, t.rot, t.origin, t.scaleV, SpriteEffects.None, 1);
                            Game1.anaglyph.Parameters["alpha"].SetValue(alf2);
                            Game1.anaglyph.Parameters["col"].SetValue(1);
                            sb.Draw(t.tx, t.LeftEyePos(separation / 2) - a, null, Color.White, t.rot, t.origin, t.scaleV, SpriteEffects.None, 1);

                        }

                    }

                }
                sb.End();

                gd.SetRenderTarget(null);
                // Kept so DrawLastFrame can show this frame again.
                txC = rt2;
                if (Game1.upscale)
                {
                    sb.Begin();
                    sb.Draw(txC, Vector2.Zero, null, Color.White, 0, Vector2.Zero, upscale, SpriteEffects.None, 1);
                    sb.End();
                }
                else
                {
                    sb.Begin();
                    sb.Draw(txC, Vector2.Zero, null, Color.White, 0, Vector2.Zero, new Vector2(1, 1), SpriteEffects.None, 1);
                    sb.End();
                }

            }
            // Text textures are made anew for each string added, so they are freed after every
            // frame. The list is then emptied, so the next frame starts with no items.
            foreach (Texture2D t in tex.OfType<String3D>().Select(s => s.tx))
            {
                if (t != null) t.Dispose();
            }
            tex = new Tex3D[0];
        }
    }
}
