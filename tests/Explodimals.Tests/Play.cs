using System.Collections.Generic;
using System.Reflection;
using Microsoft.Xna.Framework.Input;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Explodimals.Tests
{
    // Runs the game frame by frame and presses keys the way SDL reports them to MonoGame.
    static class Play
    {
        static List<Keys> Keys
        {
            get { return (List<Keys>)typeof(Keyboard).GetField("_keys", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null); }
        }

        public static void Frames(Game1 game, int n)
        {
            for (int i = 0; i < n; i++)
                game.RunOneFrame();
        }

        public static void Hold(Game1 game, Keys key, int frames)
        {
            Keys.Add(key);
            Frames(game, frames);
            Keys.Remove(key);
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

        // From the splash through the title to the main menu.
        public static Game1 ToMenu()
        {
            Game1 game = new Game1();
            Frames(game, 3);
            Press(game, Microsoft.Xna.Framework.Input.Keys.Enter);
            Frames(game, 3);
            Press(game, Microsoft.Xna.Framework.Input.Keys.Enter);
            for (int i = 0; i < 200 && Get<int>(game, "mode") != 1; i++)
                Frames(game, 1);
            return game;
        }
    }
}
