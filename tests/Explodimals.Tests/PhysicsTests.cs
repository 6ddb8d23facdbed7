using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace Explodimals.Tests
{
    public class PhysicsTests
    {
        [Fact]
        public void PlayerRestsOnTheFloorAndRollsRightWhenPushedRight()
        {
            Game1 game = Play.Menu();
            Play.ToMap(game);
            Play.ToLevel(game, 0);
            Play.Frames(game, 60);

            // level0's soil floor is at y = 600; the player is 96 across
            Vector2 rest = Play.Player.pos;
            Assert.InRange(rest.Y, 600 - 48 - 3, 600 - 48 + 1);
            Play.Frames(game, 10);
            Assert.InRange(Play.Player.pos.Y - rest.Y, -1, 1);

            Play.Hold(game, Keys.Right, 30);
            Assert.True(Play.Player.pos.X > rest.X + 48);
            Assert.InRange(Play.Player.pos.Y, 600 - 48 - 60, 600 - 48 + 1);
        }
    }
}
