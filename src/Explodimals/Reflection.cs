/*
 * Builds a screen-sized reflection overlay: queued polygons are rendered as a mask layer and a
 * burn layer, which the Game1.alpha effect combines with refl. Draw rebuilds the overlay only when
 * the scroll changes, passes it to Render3D, then empties the queue, so polygons must be re-added
 * before each Draw.
 */
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;

namespace Explodimals
{
	class Reflection
	{
		public Texture2D refl;
		GraphicsDevice gd;

        public Texture2D current;

		bool firstTex;

        public Vector2 lastScroll;

        Texture2D lastTex;

        bool same;


        RenderTarget2D rt;

		public Reflection(Texture2D r, GraphicsDevice g)
		{
			gd = g;
			refl = r;
			firstTex = true;

            // (-1,-1) makes the first Draw with polygons rebuild unless the scroll is exactly that
            // value.
            lastScroll = new Vector2(-1f, -1f);

            polys = new Polygon[0];
		}


        public Texture2D Shiny()
		{

			// Pass one draws each alphaTex centred at its position minus the scroll; the result
			// replaces and disposes the previous current.
			rt = new RenderTarget2D(gd, Game1.scrW, Game1.scrH);
			gd.SetRenderTarget(rt);

			gd.Clear(Color.Transparent);

			SpriteBatch s = new SpriteBatch(gd);
			s.Begin();

            foreach(Polygon p in polys)
                s.Draw(p.alphaTex, p.pos - ObjectHandler.scroll, null, Color.White, 0f, new Vector2(p.alphaTex.Width / 2, p.alphaTex.Height / 2), 1f, SpriteEffects.None, 0f);

			
			s.End();
			s.Dispose();

			gd.SetRenderTarget(null);
			if (current != null) current.Dispose();
			current = rt;

			// Pass two draws burn layers centred by alphaTex's size so they align with the mask.
			rt = new RenderTarget2D(gd, Game1.scrW, Game1.scrH);
			gd.SetRenderTarget(rt);

			gd.Clear(Color.Transparent);


			s = new SpriteBatch(gd);
			s.Begin();

            foreach(Polygon p in polys)
                if(p.burnTex !=null)
                    s.Draw(p.burnTex, p.pos - ObjectHandler.scroll, null, Color.White, 0f, new Vector2(p.alphaTex.Width / 2, p.alphaTex.Height / 2), 1f, SpriteEffects.None, 0f);

			
			s.End();
			s.Dispose();

			gd.SetRenderTarget(null);


			Texture2D burn = rt;

			Game1.alpha.Parameters["MaskTexture"].SetValue(current);
			Game1.alpha.Parameters["BurnTexture"].SetValue(burn);

			// Pass three draws refl through the effect; only the burn target is disposed, current
			// stays kept.
			RenderTarget2D result = new RenderTarget2D(gd, Game1.scrW, Game1.scrH);
			gd.SetRenderTarget(result);

			gd.Clear(Color.Transparent);

			s = new SpriteBatch(gd);
			s.Begin(SpriteSortMode.BackToFront, BlendState.AlphaBlend, null, null, null, Game1.alpha);

		s.Draw(refl, Vector2.Zero, Color.White);

			s.End();
			s.Dispose();

			gd.SetRenderTarget(null);
			burn.Dispose();







			return result;
		}
        Polygon[] polys;
        public void AddPoly(Polygon p)
        {
            polys = ObjectHandler.AddObject<Polygon>(polys,p);
        }
        public void AddTex(Texture2D t, Vector2 p, Vector2 scr, float s, float r, Vector2 o)
		{
            // Only records scr, so the next Draw may skip rebuilding.
            lastScroll = scr;
        }
        public void Draw(Render3D r)
		{

			if (polys.Length > 0)
			{
				// Unchanged scroll reuses the cached texture even if the polygons differ.
				if (ObjectHandler.scroll != lastScroll)
				{
					if (lastTex != null) lastTex.Dispose();
					lastTex = Shiny();
					lastScroll = ObjectHandler.scroll;
				}

				Color col = Color.White;
				r.AddTex(lastTex, 0, Vector2.Zero, 1, col, 1,0, Vector2.Zero,false);

                polys = new Polygon[0];

			}
		}
	}
}
