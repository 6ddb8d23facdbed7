/*
 * Plays into the first level through the Play helpers and checks that graphics objects made for
 * one frame are disposed by a later one: the sprite batch, the texture in r3d's tx0 once drawn
 * again, and the mask refl's Shiny left in current.
 */
using Microsoft.Xna.Framework.Graphics;
using Xunit;

namespace Explodimals.Tests
{
    public class DrawingTests
    {
        [Fact]
        public void AFrameFreesWhatTheFrameBeforeLeftAndStaysToBeDrawnAgain()
        {
            Game1 game = Play.Menu();
            Play.ToMap(game);
            Play.ToLevel(game, 0);
            SpriteBatch batch = Play.Get<SpriteBatch>(game, "spriteBatch2");
            // One frame is enough: the batch fetched before it must already be disposed
            // afterwards.
            Play.Frames(game, 1);
            Assert.True(batch.IsDisposed);

            Texture2D last = Play.Get<Texture2D>(Game1.r3d, "tx0");
            Assert.False(last.IsDisposed);
            Game1.r3d.DrawLastFrame(Play.Get<SpriteBatch>(game, "spriteBatch2"), game.GraphicsDevice);
            Play.Frames(game, 1);
            Assert.True(last.IsDisposed);

            // the shine of shiny terrain, made again as the view scrolls, frees the masks it made before
            Game1.refl.AddPoly((Polygon)ObjectHandler.obj[0][0]);
            Game1.refl.Shiny().Dispose();
            Texture2D mask = Game1.refl.current;
            Game1.refl.Shiny().Dispose();
            Assert.True(mask.IsDisposed);
        }
    }
}
