using Xunit;

namespace Explodimals.Tests
{
    public class StartTests
    {
        [Fact]
        public void GameStartsAndReachesTheMainMenu()
        {
            using (Game1 game = Play.ToMenu())
            {
                Assert.Equal(1, Play.Get<int>(game, "mode"));
                Menu menu = game.menu;
                Assert.Equal(new[] { "Play", "3D Options", "Audio Options", "Quit", "Buy Full Game" }, menu.items);
            }
        }
    }
}
