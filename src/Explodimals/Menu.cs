/*
 * Builds and draws popup menus made of an optional title, a list of text items and sliders
 * attached to some items. The constructor works out a target background size from the font. Draw
 * grows the background toward that size over several calls, first in width and then in height, and
 * draws no text until it is done. MenuBuilder maps numeric IDs to fixed item lists, with several
 * IDs sharing one menu. It swaps in a variant with a buy option when the signed-in player may buy
 * content. Draw only reads selected, to decide which item to highlight.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;

namespace Explodimals
{
    class Menu
    {
        string title;
        public string[] items;
        /// <summary>
        /// Same length as items. An entry stays null unless that item has a slider, such as index 4
        /// of the 3D menu.
        /// </summary>
        public Slider[] sliders;

        public int selected;

        /// <summary>
        /// Target size of the background box.
        /// </summary>
        public Vector2 bgScale;


        /// <summary>
        /// Size currently drawn, grown toward bgScale by Draw. It starts at zero whenever a Menu is
        /// built.
        /// </summary>
        public Vector2 bgScale2;

        /// <summary>
        /// constructor
        /// </summary>
        /// <param name="s">items in the menu</param>
        /// <param name="t">title of the menu ( null for no title )</param>
        /// <param name="numSliders">number of sliders in the menu</param>
        public Menu(string[] s, string t, int numSliders)
        {
            SpriteFont font = Game1.font1;

            title = t;
            items = s;
            sliders = new Slider[s.Length];

            bgScale2 = Vector2.Zero;

            // scale is for the end height and size of the background box
            if (title != null)
            {
                // The title reserves 1.2 times its width and 2.2 times its height, which leaves
                // room for the gap Draw adds below it.
                bgScale.X = font.MeasureString(title).X * 1.2f;
                bgScale.Y = font.MeasureString(title).Y * 2.2f;
            }

            for (int i = 0; i < items.Length; i++)
            {
                // calculate scale
                bgScale.Y += font.MeasureString(items[i]).Y;
                if (font.MeasureString(items[i]).X > bgScale.X)
                {
                    bgScale.X = font.MeasureString(items[i]).X;
                }
            }

            // Each slider reserves 30 units of height, so numSliders should match the number of
            // sliders assigned.
            bgScale.Y += numSliders * 30;

            // Keeps the box at least 0.9 times as wide as it is tall; for example, 200 by 300
            // widens to 270.
            if (bgScale.X / bgScale.Y < 0.9f)
                bgScale.X = bgScale.Y * 0.9f;
        }
        
        public void Draw(Render3D r, SpriteFont f, Texture2D bg, Texture2D sliderTex, Texture2D pointerTex)
        {
            Vector2 pos = new Vector2(Game1.scrW / 2, Game1.scrH / 2);

            // The background is drawn on every call, centred on screen and stretched from the
            // texture's own size to bgScale2.
            r.AddTex(bg, 10, new Vector2(Game1.scrW / 2, Game1.scrH / 2), new Vector2(bgScale2.X / bg.Width, bgScale2.Y / bg.Height), Color.White, 1, 0, new Vector2(bg.Width / 2, bg.Height / 2), false);

            // Width grows by 2/5 of its target per call, so it first exceeds the target after the
            // third call, overshooting to 1.2 times. Height is held at 5 during this phase.
            if (bgScale2.X < bgScale.X)
            {
                bgScale2.X += (bgScale.X / 2.5f);
                bgScale2.Y = 5;
                return; // not enough for drawing select menu, only increase both until high/wide enough to draw.
            }
            else if (bgScale2.Y < bgScale.Y)
            {
                // Height then grows by a fifth of the target width per call. Because width is at
                // least 0.9 times height, this takes at most six calls; for example, 270 by 300
                // goes 5, 59, 113, 167, 221, 275, 329.
                bgScale2.Y += (bgScale.X / 5f);
                return;
            }

            //Draw on bg
            pos.Y -= bgScale2.Y / 2;

            if (title != null && !title.Equals(""))
            {
                // pos.Y moves down by a line's height before that line is drawn. The title then
                // gets an extra fifth of its height as a gap.
                pos.Y += f.MeasureString(title).Y;
                r.addString(f, title, 10, pos, 1, Game1.TextCol);
                pos.Y += f.MeasureString(title).Y * 0.2f;
            }

            for (int i = 0; i < items.Length; i++)
            {
                if (sliders[i] == null)
                {
                    pos.Y += f.MeasureString(items[i]).Y;
                    // The selected item is drawn at depth 20 over a half-transparent black copy
                    // offset by one unit as a shadow. Other items use depth 10.
                    if (i == selected)
                    {
                        r.addString(f, items[i], 20, pos + new Vector2(1,1), 0.8f, Color.Black * 0.5f);
                        r.addString(f, items[i], 20, pos, 0.8f, Game1.SelectCol);
                    }
                    else
                        r.addString(f, items[i], 10, pos, 0.4f, Game1.TextCol);
                }
                else
                {
                    pos.Y += f.MeasureString(items[i]).Y;
                    if (i == selected)
                    {
                        r.addString(f, items[i], 20, pos + new Vector2(1,1), 0.8f, Color.Black * 0.5f);
                        r.addString(f, items[i], 20, pos, 0.8f, Game1.SelectCol);
                    }
                    else
                        r.addString(f, items[i], 10, pos, 0.4f, Game1.TextCol);

                    // The slider sits 30 units below its label, and the next item starts one
                    // slider-texture height further down.
                    sliders[i].pos = new Vector2(pos.X, pos.Y + 30);
                    sliders[i].Draw(r, sliderTex, pointerTex, i == selected);
                    pos.Y += sliderTex.Height;
                }
            }
        }
    }

    /// <summary>
    /// Menu IDs. Quit, GameRetry and GameQuit all give the Yes/No confirmation. 3D and Game3D give
    /// the same options, and so do Audio and GameAudio.
    /// </summary>
    static class MenuBuilder
    {
        /// <summary>
        /// To save typing these fuckin numbers 1,2,3,4,55555.
        /// </summary>
        public const int Menu_MainMenu = 1;
        public const int Menu_MainMenuDemo = 2;
        public const int Menu_Game = 3;
        public const int Menu_3D = 4;
        public const int Menu_Quit = 5;
        public const int Menu_GameRetry = 6;
        public const int Menu_GameQuit = 7;
        public const int Menu_LoseMenu = 8;
        public const int Menu_Game3D = 9;
        public const int Menu_WinMenu = 10;
        public const int Menu_Audio = 11;
        public const int Menu_GameAudio = 12;

        public static Menu BuildMenu(int m)
        {
            // The demo ID gives the buy option only if the player at Game1.pi is signed in to Live
            // and allowed to buy content; otherwise it falls back to the plain main menu. "Buy
            // Full Game" is added as index 4, so indices 0 to 3 mean the same in both menus.
            if (m == Menu_MainMenuDemo)
            {
                m = Menu_MainMenu; // 'Tis just an edit of Menu_MainMenu, but with added buy option
                if (SignedInGamer.SignedInGamers[Game1.pi] != null && SignedInGamer.SignedInGamers[Game1.pi].IsSignedInToLive
                    && SignedInGamer.SignedInGamers[Game1.pi].Privileges.AllowPurchaseContent)
                    m = Menu_MainMenuDemo;
            }

            switch (m)
            {
                case Menu_MainMenu:
                    return men1();
                case Menu_MainMenuDemo:
                    return men2();
                case Menu_Game:
                    return men3();
                case Menu_3D:
                    return men4();
                case Menu_Quit:
                    return men5();
                case Menu_GameRetry:
                    return men5();
                case Menu_GameQuit:
                    return men5();
                case Menu_LoseMenu:
                    return men8();
                case Menu_Game3D:
                    return men4();
                case Menu_WinMenu:
                    return men10();
                case Menu_Audio:
                    return men11();
                case Menu_GameAudio:
                    return men11();
                // An unknown ID gives an empty, untitled menu. Its target size is zero, so Draw
                // skips the growing phase and draws nothing but the background.
                default:
                    string[] t = { };
                    return new Menu(t, null, 0);
            }
        }

        private static Menu men1()
        {
            string[] i = { "Play", "3D Options", "Audio Options","Quit" };
            string t = "Main Menu";
            return new Menu(i, t, 0);
        }

        private static Menu men2()
        {
            string[] i = { "Play", "3D Options", "Audio Options","Quit", "Buy Full Game" };
            string t = "Main Menu";
            return new Menu(i, t, 0);
        }

        private static Menu men3()
        {
            string[] s = { "Resume", "3D Options", "Audio Options", "Retry", "Quit" };
            string t = "Paused";
            return new Menu(s, t, 0);
        }
        private static Menu men4()
        {
            // Separation, at index 4, is the only item with a slider, so numSliders is 1.
            string[] s = { "2D", "Side by Side 3D", "Anaglyph 3D (Red/Cyan)", "Anaglyph 3D (Red/Blue)", "Separation" };
            string t = "3D options";
            Menu m = new Menu(s, t, 1);
            m.sliders[4] = new Slider(0, 2);
            return m;
        }

        private static Menu men5()
        {
            string[] s = { "Yes", "No" };
            string t = "Are You Sure?";
            return new Menu(s, t, 0);
        }

        private static Menu men8()
        {
            string[] s = { "Retry", "Quit" };
            string t = "You Lost";
            return new Menu(s, t, 0);
        }
        private static Menu men10()
        {
            string[] s = { "Continue", "Retry", "Quit" };
            string t = "You Won";
            return new Menu(s, t, 0);
        }
        private static Menu men11()
        {
            string[] s = { "Sound Effects Volume", "Music Volume" };
            string t = "Audio Options";
            // Both items get sliders, so numSliders is 2.
            Menu m = new Menu(s, t, 2);
            m.sliders[0] = new Slider(0, 1);
            m.sliders[1] = new Slider(0, 1);
            return m;
        }
    }
}
