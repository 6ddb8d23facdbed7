/*
 * Drives the game through Play helpers that press keys and run frames, checking that what one
 * session saves (options, level progress, the designed face) is read back at the next start or map
 * visit. It also checks that one level of each setting loads its background layers and quits to
 * the map through the pause menu, and that the credits open past the map's last screen and can be
 * won. The options test and the credits test end by saving fixed values again: mode 0 with volumes
 * 0.4 and 0.7, and level states all 0 except the first at 1.
 */
using System.Globalization;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace Explodimals.Tests
{
    // The full game behind the trial check: saving, the 100 levels, the credits.
    public class FullGameTests
    {
        [Fact]
        public void OptionsSavedByTheMenusAreReadAtTheNextStart()
        {
            // a culture that writes 0.4 as "0,4"
            CultureInfo culture = CultureInfo.CurrentCulture;
            // The body runs under this culture and the finally block restores the previous one, so
            // a failing assertion cannot leave later tests in it.
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                OptionsSavedAndReadAgain();
            }
            finally
            {
                CultureInfo.CurrentCulture = culture;
            }
        }

        static void OptionsSavedAndReadAgain()
        {
            Play.FullGame(game =>
            {
                float music = Game1.audio.musicVolume;
                Assert.Equal(new[] { "Play", "3D Options", "Audio Options", "Quit" }, game.menu.items);
                // Down then A opens 3D Options, the second item; two more Downs and A are expected
                // to leave r3d.mode at 2.
                Play.Press(game, Keys.Down);
                Play.Press(game, Keys.A);
                Play.Press(game, Keys.Down);
                Play.Press(game, Keys.Down);
                Play.Press(game, Keys.A);
                Assert.Equal(2, Game1.r3d.mode);

                // The next Down, Down, A is expected to open Audio Options, where holding Left for
                // 120 frames brings the sound volume down to 0.
                Play.Press(game, Keys.Down);
                Play.Press(game, Keys.Down);
                Play.Press(game, Keys.A);
                Play.Hold(game, Keys.Left, 120);
                Play.Press(game, Keys.A);
                Assert.Equal(0, Game1.audio.soundVolume);

                // Mode and volumes are changed in memory only, so the asserts after Title can pass
                // only if Title reloads the values the menus saved.
                Game1.r3d.mode = 0;
                Game1.audio.VolumeChange(0.4f, 0.7f);
                // With Game1.device null, a FileStuff read of Options is expected to give an empty
                // line.
                Game1.device = null;
                Assert.Equal("", new FileStuff("Options").ReadLine());
                Play.Title(game);
                Assert.Equal(2, Game1.r3d.mode);
                Assert.Equal(0, Game1.audio.soundVolume);
                Assert.Equal(music, Game1.audio.musicVolume);

                // Saves mode 0 and volumes 0.4 and 0.7 as the options later starts read.
                Game1.r3d.mode = 0;
                Game1.audio.VolumeChange(0.4f, 0.7f);
                new Options().Save(Game1.r3d, Game1.audio);
            });
        }

        [Fact]
        public void WinningSavesProgressThatTheNextPlayReads()
        {
            Play.FullGame(game =>
            {
                ObjectHandler objects = Play.ToMap(game);
                Play.ToLevel(game, 0);
                LevelTests.EatCake(game);

                // Play.Menu's result is not kept; the asserts read the levels array through the
                // objects handler taken before the win.
                Play.Menu();
                Play.ToMap(game);
                LevelSelectLevel[] levels = Play.Get<LevelSelectLevel[]>(objects, "levels");
                Assert.Equal(100, levels.Length);
                Assert.Equal(3, levels[0].state);
                Assert.Equal(1, levels[1].state);
                Assert.Equal(0, levels[2].state);
            });
        }

        [Fact]
        public void SavedFaceIsLoadedAtTheNextPlayAndBCancelsBackToIt()
        {
            Play.FullGame(game =>
            {
                ObjectHandler objects = Play.ToMap(game);
                Play.Press(game, Keys.Y);
                Assert.True(objects.makingFace);
                FaceDesigner designer = Play.Get<FaceDesigner>(objects, "faceMaker");
                // Stepping Left when the face index is above 0 and Right otherwise keeps the step
                // from going below face 0.
                Play.Press(game, designer.currentFace.face > 0 ? Keys.Left : Keys.Right);
                int face = designer.currentFace.face;
                Play.Press(game, Keys.A);
                Assert.False(objects.makingFace);

                Play.Menu();
                Play.ToMap(game);
                designer = Play.Get<FaceDesigner>(objects, "faceMaker");
                Assert.False(objects.makingFace);
                Assert.Equal(face, designer.currentFace.face);

                Play.Press(game, Keys.Y);
                Play.Press(game, designer.currentFace.face > 0 ? Keys.Left : Keys.Right);
                Assert.NotEqual(face, designer.currentFace.face);
                // B must leave the designer and bring back the face confirmed earlier with A,
                // dropping the change just made.
                Play.Press(game, Keys.B);
                Assert.False(objects.makingFace);
                Assert.Equal(face, designer.currentFace.face);
            });
        }

        [Fact]
        public void ALevelOfEverySettingPlaysWithItsBackgrounds()
        {
            Play.FullGame(game =>
            {
                ObjectHandler objects = Play.ToMap(game);
                Setting[] settings = Play.Get<Setting[]>(objects, "settings");
                // Plays levels 19, 39, 59, 79 and 99 (s * 20 + 19), the last of each block of 20,
                // each expected to use setting s.
                for (int s = 0; s < 5; s++)
                {
                    Play.ToLevel(game, s * 20 + 19);
                    Play.Frames(game, 10);
                    Assert.Equal(s, Play.Get<Level>(objects, "level").setting);
                    Assert.All(settings[s].layers, l => Assert.NotNull(l));
                    Assert.False(objects.choosingLevel);

                    // Confirming pause item 4 is expected to leave the level for the map, ready
                    // for the next setting.
                    Play.PauseAndConfirm(game, 4);
                    Assert.True(objects.choosingLevel);
                }
            });
        }

        [Fact]
        public void CreditsFollowTheLastMapScreenAndCanBeWon()
        {
            Play.FullGame(game =>
            {
                ObjectHandler objects = Play.ToMap(game);
                LevelSelectLevel[] levels = Play.Get<LevelSelectLevel[]>(objects, "levels");
                // Saving all 100 levels at state 2 is expected to make the map open on screen 4.
                foreach (LevelSelectLevel l in levels)
                    l.state = 2;
                LevelSelectLevel.SaveStatus(levels);
                try
                {
                    Play.Menu();
                    Play.ToMap(game);
                    Assert.Equal(4, objects.levSelScreen);
                    // With the map marker placed at x 1200, holding Right for 5 frames is expected
                    // to leave the map for the credits level.
                    Play.Get<Thing>(objects, "levSelThing").pos = new Vector2(1200, 360);
                    Play.Hold(game, Keys.Right, 5);
                    Assert.False(objects.choosingLevel);

                    // More than 40 objects in obj[2] is taken as the sign that the credits are
                    // loaded.
                    Assert.True(ObjectHandler.obj[2].Length > 40);
                    // Retry in the pause menu loads the credits again and frees the last load's textures
                    Texture2D bomb = ObjectHandler.bomb;
                    Play.PauseAndConfirm(game, 3);
                    Assert.True(bomb.IsDisposed);
                    Assert.True(ObjectHandler.obj[2].Length > 40);
                    Play.Frames(game, 5);
                    // The player touches the big ball where it is in this frame, however long a frame is.
                    GameObject ball = ObjectHandler.obj[2][1];
                    // Places the player above the ball at half the sum of the two sizes less 4, so
                    // they start close enough to touch.
                    Play.MovePlayer(game, ball.pos - new Vector2(0, (ball.size + Play.Player.size) / 2 - 4));
                    // Runs up to 100 single frames, stopping as soon as touching the ball returns
                    // the game to the map.
                    for (int i = 0; i < 100 && !objects.choosingLevel; i++)
                        Play.Frames(game, 1);
                    Assert.True(objects.choosingLevel);
                }
                finally
                {
                    // Restores a fresh save with only level 0 open, even when an assertion failed.
                    foreach (LevelSelectLevel l in levels)
                        l.state = 0;
                    levels[0].state = 1;
                    LevelSelectLevel.SaveStatus(levels);
                }
            });
        }
    }
}
