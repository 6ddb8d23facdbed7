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
            // The centre rests at 600 - 48 = 552; up to 3 px above that or 1 px into the floor is
            // accepted.
            Assert.InRange(rest.Y, 600 - 48 - 3, 600 - 48 + 1);
            Play.Frames(game, 10);
            // Moving at most 1 px over 10 more frames shows the player is at rest, not still
            // falling.
            Assert.InRange(Play.Player.pos.Y - rest.Y, -1, 1);

            // frames have no fixed length, so Right is held only until the player has rolled
            // past rest.X + 48, and not into the pig and the level's edge beyond it
            Play.HeldKeys.Add(Keys.Right);
            for (int i = 0; i < 30 && Play.Player.pos.X <= rest.X + 48; i++)
                Play.Frames(game, 1);
            Vector2 rolled = Play.Player.pos;
            Play.HeldKeys.Remove(Keys.Right);
            Play.Frames(game, 2);
            Assert.True(rolled.X > rest.X + 48);
            Assert.InRange(rolled.Y, 600 - 48 - 60, 600 - 48 + 1);
        }

        static Polygon Box(Game1 game, float left, float top, float right, float bottom)
        {
            Line[] lines =
            {
                new StraightLine(new Vector2(left, top), new Vector2(right, top)),
                new StraightLine(new Vector2(right, top), new Vector2(right, bottom)),
                new StraightLine(new Vector2(right, bottom), new Vector2(left, bottom)),
                new StraightLine(new Vector2(left, bottom), new Vector2(left, top)),
            };
            return new Polygon(lines, game.GraphicsDevice, ObjectHandler.materials[0], false);
        }

        // The things' own physics (Physics.cs) against a floor whose top is at y = 100.
        [Fact]
        public void TheThingsOwnPhysicsKeepsThemOutOfTheTerrainAndOnEachOther()
        {
            Game1 game = Play.Menu();
            Polygon floor = Box(game, 0, 100, 200, 300);
            Polygon[] polys = { floor };

            // a ball of radius 50 may not move to 40 px above the floor
            Thing ball = new Thing(100, new Vector2(100, 0), game.GraphicsDevice);
            // A centre at y 60 puts the bottom at 110, 10 px into the floor at y 100, so both
            // overloads must return 0.
            Assert.Equal(0, Physics.checkNewPos(ball, null, new Vector2(0, 60), polys, new GameObject[0]));
            Assert.Equal(0, Physics.checkNewPos(0, ball, null, new Vector2(0, 60), polys, new GameObject[0]));

            // a ball that fell into the floor goes back out of the top; one at rest is not lost
            ball.pos = new Vector2(100, 120);
            ball.speed = new Vector2(0, 10);
            Physics.IntersectsNormal(ball, polys);
            Assert.True(ball.pos.Y < 100);
            ball.pos = new Vector2(100, 120);
            ball.speed = Vector2.Zero;
            Physics.IntersectsNormal(ball, polys);
            Assert.False(float.IsNaN(ball.pos.Y));

            // pushed up out of the floor, under a ceiling at y = 5 that blocks the push
            ball.pos = new Vector2(100, 60);
            // The bottom at 110 is 10 px into the floor, so the push stays 10 up even though the
            // ceiling is in the way.
            Physics.BounceOff(ball, floor, new GameObject[] { floor, Box(game, 0, -200, 200, 5) }, new GameObject[0]);
            Assert.Equal(new Vector2(0, -10), ball.posChange);

            // a ball resting just on top of another is the one held up
            Thing top = new Thing(100, new Vector2(0, -101), game.GraphicsDevice);
            Thing under = new Thing(100, Vector2.Zero, game.GraphicsDevice);
            Physics.ThingOnThing(top, under, false);
            Assert.Equal(2, top.supported);
            Assert.Equal(0, under.supported);
        }
    }
}
