/*
 * Animates one explosion or smoke puff. Each Draw call queues sprites to Render3D and then
 * advances step by 2, so Draw also acts as the update and must run once per frame.
 */
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace Explodimals
{
    class Explosion
    {
        Vector2 pos;
        public float step;
        float rot;
        public float size;
        bool justSmoke;
        public Explosion(Vector2 p,float s)
        {
            pos = p;
            step = 1;
            size = s;
            Random r = new Random();
            // The starting rotation ranges from 0 to 6.1 radians.
            rot = r.Next(62) / 10f;
        }
        public Explosion(Vector2 p,float s,bool js)
        {
            pos = p;
            step = 1;
            size = s;
            Random r = new Random();
            rot = r.Next(62) / 10f;
            justSmoke = js;
        }

        public void Draw(Render3D r, Texture2D expTex, Texture2D smkTex)
        {
            rot += 0.006f;
            float layer1 = step * 2;
            float scale = (step + 15) * 3;
            if (justSmoke)
            {
                // Smoke-only puffs scale with size*2 and rise by size*2 on every call.
                scale *= size *2;
                pos.Y -= size * 2;
            }
            else
            {
                scale *= (size / 48f);
            }
            // Normal smoke fades to 0 at step 60, about 30 calls from step 1.
            float alpha = 1-(step/60f);
            if (justSmoke)
            {
                // Smoke-only alpha starts at 1/8 and fades over about 60 calls.
                alpha = 1 - (step - 1f) / 120f;
                alpha /= 8f;
            }
            r.AddTex(smkTex, layer1, pos, scale / smkTex.Width, Color.White, alpha, rot, new Vector2(smkTex.Width / 2, smkTex.Height / 2));
            // The fire sprite shows only while step is below 30, fading as it grows and drifts up
            // by step pixels.
            if (step < 30 && !justSmoke)
            {

                float layer2 = step * 5;
                float scale2 = (step * 10);
                float alpha2 = 1 - step / 30f;
                r.AddTex(expTex, layer2, pos + new Vector2(0, -step), scale2 / expTex.Width, Color.White, alpha2, rot, new Vector2(expTex.Width / 2, expTex.Height / 2));
            }
            step += 2;
        }
    }
}
