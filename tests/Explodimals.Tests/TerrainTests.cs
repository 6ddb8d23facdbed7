using System;
using Microsoft.Xna.Framework;
using Xunit;

namespace Explodimals.Tests
{
    // The lines, arcs and polygons that the terrain is made of.
    public class TerrainTests
    {
        [Fact]
        public void ArcsKnowTheirCentreLengthAndCrossings()
        {
            Arc half = new Arc(new Vector2(0, 0), new Vector2(100, 0), false);
            // Two points only: a half round across a diameter of 100, radius 50, length 50π ≈
            // 157.08.
            Assert.Equal(50 * Math.PI, half.length, 2);

            // Radius 100 over a chord of 100 makes an equilateral triangle: 60°, so 100π/3 ≈
            // 104.72.
            Arc sixth = new Arc(new Vector2(0, 0), new Vector2(100, 0), 100f, false);
            Assert.Equal(100, (sixth.centre - sixth.start).Length(), 2);
            Assert.Equal(100, (sixth.centre - sixth.end).Length(), 2);
            Assert.Equal(100 * Math.PI / 3, sixth.length, 2);

            // a quarter round (0, 0) from (10, 0) to (0, 10), and a half round (10, 0) on its left:
            // the circles cross at (5, -8.66), off the quarter, and at (5, 8.66), 2/3 along it
            Arc quarter = new Arc(new Vector2(10, 0), new Vector2(0, 10), Vector2.Zero, false);
            Arc left = new Arc(new Vector2(10, -10), new Vector2(10, 10), new Vector2(10, 0), true);
            // (5, 8.66) lies 60° round from (10, 0), and 60 of the quarter's 90° is 2/3.
            Assert.Equal(2 / 3f, quarter.intersectPoint(left), 3);

            // the angle at a joint with another arc is between both arcs' own
            Arc next = new Arc(new Vector2(0, 10), new Vector2(-17.07f, 2.93f), new Vector2(-7.07f, 2.93f), false);
            Assert.Equal((float)(next.AngleStart() + quarter.AngleEnd()) / 2, next.AngleWith(quarter), 3);
        }

        [Fact]
        public void TheAngleAtAJointOfTwoLinesPointingLeftPointsLeft()
        {
            Line a = new StraightLine(new Vector2(10, -0.5f), Vector2.Zero);
            Line b = new StraightLine(Vector2.Zero, new Vector2(-10, -0.5f));
            // Cos below -0.99 keeps the angle within about 8° of π, pointing left.
            Assert.True(Math.Cos(a.AngleWith(b)) < -0.99);
        }

        [Fact]
        public void APolygonIsClosedAndBoundedWhateverItsLines()
        {
            Game1 game = Play.Menu();
            Material soil = ObjectHandler.materials[2];
            // a square whose first line is too short to keep, with a small gap at one corner and a
            // wide one at another
            Line[] lines =
            {
                new StraightLine(new Vector2(0, 0), new Vector2(0.05f, 0)),
                new StraightLine(new Vector2(0.05f, 0), new Vector2(100, 0)),
                new StraightLine(new Vector2(100, 0), new Vector2(100, 100)),
                new StraightLine(new Vector2(99, 100), new Vector2(0, 100)),
                new StraightLine(new Vector2(0, 100), new Vector2(0, 50)),
            };
            Polygon square = new Polygon(lines, game.GraphicsDevice, soil, false);
            // Five stay: the 0.05-long line goes, and the 50-wide gap from (0, 50) to (0, 0) takes
            // a line.
            Assert.Equal(5, square.lines.Length);
            for (int i = 0; i < square.lines.Length; i++)
                Assert.True((square.lines[i].end - square.lines[(i + 1) % square.lines.Length].start).Length() < 0.01f);

            // three quarters of a round (50, 50), from the top over the right and the bottom to the left
            Line[] pie =
            {
                new StraightLine(new Vector2(50, 50), new Vector2(50, 0)),
                new Arc(new Vector2(50, 0), new Vector2(0, 50), new Vector2(50, 50), false),
                new StraightLine(new Vector2(0, 50), new Vector2(50, 50)),
            };
            Polygon piece = new Polygon(pie, game.GraphicsDevice, soil, 0);
            // The three quarters pass the top, right, bottom and left of the round, so its bounds
            // are the full 0 to 100.
            Assert.Equal(new[] { 0f, 100f, 0f, 100f }, new[] { piece.left, piece.right, piece.top, piece.bottom });
        }
    }
}
