using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using FarseerPhysics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Explodimals.Tests
{
    // Runs the game frame by frame and presses keys the way SDL reports them to MonoGame.
    static class Play
    {
        public static List<Keys> HeldKeys
        {
            // Keyboard keeps this list private and static, so reflection reaches it; a key in it
            // counts as held until removed.
            get { return (List<Keys>)typeof(Keyboard).GetField("_keys", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null); }
        }

        public static void Frames(Game1 game, int n)
        {
            for (int i = 0; i < n; i++)
                game.RunOneFrame();
        }

        public static void Hold(Game1 game, Keys key, int frames)
        {
            HeldKeys.Add(key);
            Frames(game, frames);
            HeldKeys.Remove(key);
            // Two frames with the key up, so the release is seen and a next press of the same key
            // reads as new.
            Frames(game, 2);
        }

        public static void Press(Game1 game, Keys key)
        {
            Hold(game, key, 2);
        }

        public static T Get<T>(object o, string name)
        {
            return (T)o.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance).GetValue(o);
        }

        public static void Set(object o, string name, object value)
        {
            o.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance).SetValue(o, value);
        }

        static Game1 game;

        // One game for the whole run (MonoGame's audio starts once a process): the first call
        // starts it and goes through the splash and the title; later calls go back to the main
        // menu as B on the level map does. Saves go to a folder of the run's own.
        public static Game1 Menu()
        {
            if (game == null)
            {
                // Set before the first Game1 is built, so every save of the run goes under this
                // new temp folder.
                Environment.SetEnvironmentVariable("XDG_DATA_HOME", Directory.CreateTempSubdirectory("explodimals").FullName);
                game = ToMenu(new Game1());
            }
            else
            {
                // The menu is rebuilt and the mode and running flag forced directly, so a test
                // starts on the main menu whatever screen the last one left.
                game.GetType().GetMethod("NewMenu", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(game, new object[] { 1 });
                Set(game, "mode", 1);
                Set(game, "running", false);
                Frames(game, 2);
            }
            return game;
        }

        // From the splash (or the title) to the main menu.
        public static Game1 ToMenu(Game1 game)
        {
            Frames(game, 3);
            // Title is mode 0 (see Title), so a negative mode is still before it and needs one
            // more Enter.
            if (Get<int>(game, "mode") < 0)
            {
                Press(game, Keys.Enter);
                Frames(game, 3);
            }
            Press(game, Keys.Enter);
            // Up to 200 frames for mode 1; the bound stops a hang, and callers assert the mode
            // themselves.
            for (int i = 0; i < 200 && Get<int>(game, "mode") != 1; i++)
                Frames(game, 1);
            return game;
        }

        // The full game, as a paid player has it: only a test sets the trial off, and sets it back.
        public static void FullGame(Action<Game1> test)
        {
            // Trial mode is static and shared by every test; the finally sets it back even when
            // the test fails.
            Guide.IsTrialMode = false;
            try
            {
                Game1 game = Menu();
                // Cleared so the pass through the title picks the storage device again.
                Game1.device = null;
                Title(game);
                test(game);
            }
            finally
            {
                Guide.IsTrialMode = true;
            }
        }

        // B on the main menu goes back to the title; Start there picks the storage device and
        // loads the options, as at the next start of the game.
        public static void Title(Game1 game)
        {
            Press(game, Keys.B);
            Assert.Equal(0, Get<int>(game, "mode"));
            ToMenu(game);
            Assert.Equal(1, Get<int>(game, "mode"));
        }

        public static ObjectHandler Objects(Game1 game)
        {
            return Get<ObjectHandler>(game, "objects");
        }

        // Play on the main menu; the face designer (when it opens) saves the face it shows.
        public static ObjectHandler ToMap(Game1 game)
        {
            ObjectHandler objects = Objects(game);
            Press(game, Keys.Enter);
            // Waits until loading is over (-1) and either the face designer or the level map is
            // up.
            for (int i = 0; i < 200 && !(objects.iLoading == -1 && (objects.makingFace || objects.choosingLevel)); i++)
                Frames(game, 1);
            if (objects.makingFace)
                Press(game, Keys.A);
            return objects;
        }

        // Unlocks level n, rolls the map's ball onto it, opens its loading card and starts it.
        public static void ToLevel(Game1 game, int n)
        {
            ObjectHandler objects = Objects(game);
            LevelSelectLevel level = Get<LevelSelectLevel[]>(objects, "levels")[n];
            // At least 1, so a locked level opens and a higher state is kept.
            level.state = Math.Max(level.state, 1);
            Set(objects, "levSelScreen", level.setting);
            Get<Thing>(objects, "levSelThing").pos = level.pos;
            Frames(game, 1);
            Press(game, Keys.A);
            // The second A comes only once iLoading reaches 99, or after 20 frames.
            for (int i = 0; i < 20 && objects.iLoading != 99; i++)
                Frames(game, 1);
            Press(game, Keys.A);
        }

        // Enter pauses a level; picks item n of the pause menu (3 Retry, 4 Quit) and Yes to "Are you sure?".
        public static void PauseAndConfirm(Game1 game, int n)
        {
            Press(game, Keys.Enter);
            for (int i = 0; i < n; i++)
                Press(game, Keys.Down);
            Press(game, Keys.A);
            Press(game, Keys.A);
        }

        public static GameObject Player
        {
            get { return ObjectHandler.obj[2][0]; }
        }

        // Puts the player at a point of the level (display units), at rest, where the game's
        // checks of the next frame see it too.
        public static void MovePlayer(Game1 game, Vector2 pos)
        {
            Player.pos = pos;
            // Both the drawn pos and the Farseer body move, the body in sim units; zero velocity
            // keeps it where put.
            Player.body.Position = ConvertUnits.ToSimUnits(pos);
            Player.body.LinearVelocity = Vector2.Zero;
            Frames(game, 1);
        }

        public static bool InTerrain(Vector2 point)
        {
            return ObjectHandler.obj[0].Any(p => ((Polygon)p).Contains(point));
        }
    }
}
