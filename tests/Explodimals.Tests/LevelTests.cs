using System.Linq;
using Xunit;

namespace Explodimals.Tests
{
    public class LevelTests
    {
        [Fact]
        public void EveryLevelFileLoadsWhatTheMapPromises()
        {
            Game1 game = Play.Menu();
            for (int n = 0; n < 100; n++)
            {
                LevelInfo info = Level.GetInfo(n);
                Level level = new Level(n, game.GraphicsDevice, false);
                Assert.Equal("\"" + info.name + "\"", level.name);
                Assert.Equal(info.cakes, level.winThings.Length);
                Assert.True(level.polys.Length > 0);
                Assert.All(level.winThings, i => Assert.Equal(-1, level.things[i].animal));
                Assert.Contains(level.things.Skip(1), t => t.animal >= 0);
            }
        }
    }
}
