/*
 * Checks that the shared game from Play.Menu sits in mode 1, showing the main menu's five items.
 */
using Xunit;

namespace Explodimals.Tests
{
    public class StartTests
    {
        [Fact]
        public void GameStartsAndReachesTheMainMenu()
        {
            Game1 game = Play.Menu();
            Assert.Equal(1, Play.Get<int>(game, "mode"));
            Assert.Equal(new[] { "Play", "3D Options", "Audio Options", "Quit", "Buy Full Game" }, game.menu.items);
        }
    }
}
