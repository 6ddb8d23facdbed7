/*
 * Tests the level files and their play, all through the one shared game that Play.Menu returns.
 * Every numbered level file must load with the name and cake count its map entry gives. A level
 * saved under a comma-decimal culture must load again unchanged, and a thrown bomb must clear some
 * terrain points but not others. Eating the cake must win and raise the level's state on the map.
 * ThrowDownFrom and EatCake drive the player through Play's frame and key helpers and wait a
 * bounded number of frames for each outcome.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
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
                // The loaded name keeps quotation marks around it that the name from GetInfo does
                // not have.
                Assert.Equal("\"" + info.name + "\"", level.name);
                Assert.Equal(info.cakes, level.winThings.Length);
                Assert.True(level.polys.Length > 0);
                // Each win index points into things at a thing with animal -1, while at least one
                // thing after index 0 has an animal value of 0 or more.
                Assert.All(level.winThings, i => Assert.Equal(-1, level.things[i].animal));
                Assert.Contains(level.things.Skip(1), t => t.animal >= 0);
            }
        }

        [Fact]
        public void ASavedLevelLoadsAgainWithItsTargetsAndThings()
        {
            Game1 game = Play.Menu();
            string folder = Directory.GetCurrentDirectory();
            CultureInfo culture = CultureInfo.CurrentCulture;
            // de-DE writes 0.5 as 0,5, so the round trip fails if sizes are written and read with
            // different decimal separators.
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            // level100 is written by relative name into the test output folder; the finally block
            // deletes it and restores the folder and culture.
            Directory.SetCurrentDirectory(AppContext.BaseDirectory);
            try
            {
                Level level = new Level(1, game.GraphicsDevice, false);
                // The changed size shows that the second load read the saved file rather than
                // level 1 again.
                level.things[1].size += 0.5f;
                level.ToFile(100);
                Level again = new Level(100, game.GraphicsDevice, false);
                Assert.Equal(level.targetTime, again.targetTime);
                Assert.Equal(level.things.Select(t => t.size), again.things.Select(t => t.size));
            }
            finally
            {
                File.Delete("level100");
                Directory.SetCurrentDirectory(folder);
                CultureInfo.CurrentCulture = culture;
            }
        }

        [Fact]
        public void BombCarvesSoilButNotStone()
        {
            Game1 game = Play.Menu();
            Play.ToMap(game);
            Play.ToLevel(game, 1);
            Assert.True(Play.InTerrain(new Vector2(560, 570)));
            Assert.True(Play.InTerrain(new Vector2(900, 620)));

            ThrowDownFrom(game, new Vector2(560, 380));
            Assert.True(Play.InTerrain(new Vector2(560, 570)));
            Assert.False(Play.InTerrain(new Vector2(560, 620)));

            ThrowDownFrom(game, new Vector2(900, 440));
            Assert.False(Play.InTerrain(new Vector2(900, 620)));
        }

        static void ThrowDownFrom(Game1 game, Vector2 pos)
        {
            Play.MovePlayer(game, pos);
            // bombsUsed is read by reflection as a float, and the throw must raise it by exactly
            // one.
            float bombsUsed = Play.Get<float>(Play.Objects(game), "bombsUsed");
            // NumPad2 is held across the whole Space press, so the game reads both keys together.
            Play.HeldKeys.Add(Keys.NumPad2);
            Play.Press(game, Keys.Space);
            Play.HeldKeys.Remove(Keys.NumPad2);
            Assert.Equal(bombsUsed + 1, Play.Get<float>(Play.Objects(game), "bombsUsed"));
            // Runs up to 300 frames until obj[1] is empty, then 20 more, so the terrain is checked
            // only after the throw has played out.
            for (int i = 0; i < 300 && ObjectHandler.obj[1].Length > 0; i++)
                Play.Frames(game, 1);
            Assert.Empty(ObjectHandler.obj[1]);
            Play.Frames(game, 20);
        }

        [Fact]
        public void EatingEveryCakeWinsWithAStarWithinTimeAndBombs()
        {
            Game1 game = Play.Menu();
            ObjectHandler objects = Play.ToMap(game);
            LevelSelectLevel[] levels = Play.Get<LevelSelectLevel[]>(objects, "levels");

            Play.ToLevel(game, 0);
            // With timer at 1e9, the first win leaves level 0 at state 2 and unlocks level 1
            // (state 1). The second win, without that timer, reaches state 3.
            Play.Set(objects, "timer", 1e9f);
            EatCake(game);
            Assert.Equal(2, levels[0].state);
            Assert.Equal(1, levels[1].state);

            // A after the win returns to the level map.
            Play.Press(game, Keys.A);
            Assert.True(objects.choosingLevel);
            Play.ToLevel(game, 0);
            EatCake(game);
            Assert.Equal(3, levels[0].state);
        }

        internal static void EatCake(Game1 game)
        {
            Play.Frames(game, 5);
            Assert.Equal(0, Play.Objects(game).won);
            // The player is set at rest 60 units to the left of obj[2][2].
            Play.MovePlayer(game, ObjectHandler.obj[2][2].pos - new Vector2(60, 0));
            // Runs at most 100 frames until won reaches 60.
            for (int i = 0; i < 100 && Play.Objects(game).won < 60; i++)
                Play.Frames(game, 1);
            Assert.True(Play.Objects(game).won >= 60);
        }
    }
}
