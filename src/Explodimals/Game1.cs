/*
 * Runs the game's top-level loop. It loads shared content into static fields, then drives a state
 * machine held in mode: a timed splash (negative values), the title screen (0), the main menu (1),
 * play (2) and pause (3). Update first handles gamer sign-in and storage-device selection. It then
 * reads controls, routes menu input through MenuSelect and NewMenu, and hands play to the
 * ObjectHandler. Draw queues the scene's sprites into the shared Render3D, which renders them in
 * one call near the end of the frame. Button latches such as menBut, backUp and arrowUp make each
 * press act once, until the control is released.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.Storage;

namespace Explodimals
{
    /// <summary>
    /// This is the main type for your game
    /// </summary>
    class Game1 : Microsoft.Xna.Framework.Game
    {
        public static Polygon[] LastPolyArray;
        /// <summary>
        /// Back-buffer size requested in Initialize. The layout values scrW and scrH below are kept
        /// separately.
        /// </summary>
        public static int scrW2 = 1280;
        public static int scrH2 = 720;

        /// <summary>
        /// Set while the game waits for a signed-in gamer to pick a storage device. Update clears
        /// it once a device is accepted or the step is skipped.
        /// </summary>
        bool pickingStorage = false;
        /// <summary>
        /// Set when Start is pressed on the title screen, so Draw shows the "Loading" message. Draw
        /// clears it once the main menu is shown.
        /// </summary>
        bool firstLoad = false;

        public static Microsoft.Xna.Framework.Color TextCol = Microsoft.Xna.Framework.Color.DarkOliveGreen;
        public static Microsoft.Xna.Framework.Color SelectCol = new Color(170,214,94);

        GraphicsDeviceManager graphics;
        SpriteBatch spriteBatch;
        SpriteBatch spriteBatch2;

        public static Random rnd = new Random();
        bool fullscreen = false;
        bool titleSafe = false;
        /// <summary>
        /// Set when Update asks the guide for a sign-in. Once a gamer is signed in on pi, Update
        /// returns to the title state and starts storage selection.
        /// </summary>
        public static bool signingIn = false;

        public static bool upscale = true;
        public static int scrW = 1280;
        public static int scrH = 720;
        /// <summary>
        /// Taken from scrW and scrH when the class is first initialized, because static
        /// initializers run in textual order. Later changes to scrW or scrH do not carry over here.
        /// </summary>
        public static int levW = scrW;
        public static int levH = scrH;

        /// <summary>
        /// When set before content loads, LoadContent skips the splash, title and menus and starts
        /// play at once.
        /// </summary>
        public static bool straightIn = false;
        public static bool stealthMode = false;

        /// <summary>
        /// Opacity for the scrolling sky. Draw raises it by 0.01 each frame up to 1, so the sky
        /// fades in over about 100 drawn frames.
        /// </summary>
        float skyAlph = 0;

        Input input;
        Texture2D alphaTest;

        public static Effect alpha;
        public static Effect anaglyph;
        public static Effect explosion;
        public static Texture2D shiny;
        public static Reflection refl;

        public static Render3D r3d;
        public static SpriteFont font1;
        Texture2D splash;
        Texture2D splash2;
        Texture2D logo;

        /// <summary>
        /// Menu textures shared with Menu.Draw, which receives menBg, sliderTex and pointerTex in
        /// Draw.
        /// </summary>
        public static Texture2D menBg;
        public static Texture2D menBg1;
        public static Texture2D menBg2;
        public static Texture2D menBg3;
        public static Texture2D sliderTex;
        public static Texture2D pointerTex;

        GamePadState pad;

        /// <summary>
        /// Gamepad that pressed Start on the title screen. Later input, sign-in checks, storage
        /// selection and vibration use it.
        /// </summary>
        public static PlayerIndex pi;

        /// <summary>
        /// Zero means no menu is open. Any other value is a MenuBuilder menu id that MenuSelect
        /// dispatches on.
        /// </summary>
        int currentMenu;
        /// <summary>
        /// Game state. Negative values count the splash frames up to 0 (title screen); 1 is the
        /// main menu, 2 is play and 3 is paused.
        /// </summary>
        int mode;

        public Menu menu;

        /// <summary>
        /// Press latches. Each is cleared when its action fires and set again only on a frame where
        /// the control is not held, so a held button triggers once. menBut covers Start and A,
        /// backUp covers B and the in-game Start, and arrowUp covers vertical stick moves.
        /// </summary>
        bool menBut = false;
        bool backUp = false;
        bool running = false;
        bool arrowUp = false;

        ObjectHandler objects;

        /// <summary>
        /// Elapsed time in units of a 60 Hz frame, rebuilt during each Update and zeroed at its
        /// end. timeMultipleD does the same for each Draw, in 30 Hz units.
        /// </summary>
        float timeMultipleU;
        float timeMultipleD;

        Options opt;

        public static Audio audio;

        /// <summary>
        /// Position passed to each title-screen Explosion.
        /// </summary>
        Vector2 explPos = new Vector2(565, 365);

        Screen s;

        MessageBox m;
        /// <summary>
        /// Set by the main menu's start item. Update starts play once the screen transition s
        /// reports done.
        /// </summary>
        bool readytostart = false;

        Texture2D bg;
        /// <summary>
        /// Horizontal scroll of the sky texture. Draw wraps it back by one texture width whenever
        /// it passes bg.Width.
        /// </summary>
        float bgOffset = 0;

        float avgfps = 0;
        float avgover = 0;

        Explosion expl;

        /// <summary>
        /// Pending storage-selector call. Update passes it to EndShowSelector once it completes or
        /// the guide has been seen to close.
        /// </summary>
        private IAsyncResult result;
        private bool deviceChosen = false;
        /// <summary>
        /// Texture shared by the screen effect, the menus and the title-safe bands.
        /// </summary>
        public static Texture2D dot;

        /// <summary>
        /// Storage device for the signed-in gamer. Update drops it when that gamer signs out.
        /// </summary>
        public static StorageDevice device;
        /// <summary>
        /// These three flags track one selector request: called, then seen with the guide open,
        /// then ended when the guide closes again. The title screen resets all three to start over.
        /// </summary>
        private bool DeviceSelectorCalled = false;
        private bool DeviceSelectorShown = false;
        private bool DeviceSelectorEnded = false;

        /// <summary>
        /// While set, Update skips menus and play and handles only A (marketplace) and B (exit).
        /// Draw shows buyTex over the sky instead of the scene.
        /// </summary>
        public static bool showBuyScreen = false;
        Texture2D buyTex;

        /// <summary>
        /// Constructor
        /// </summary>
        public Game1()
        {
            graphics = new GraphicsDeviceManager(this);
            Content.RootDirectory = "Content";
            // Gamer services back the sign-in, guide, trial-mode and storage-selector calls used
            // in Update.
            Components.Add(new Microsoft.Xna.Framework.GamerServices.GamerServicesComponent(this));
            // Asks for 34 ms frames, about 29 per second. Initialize later turns IsFixedTimeStep
            // off, so Update and Draw are not paced to this interval.
            TargetElapsedTime = new TimeSpan(0, 0, 0, 0, 34);

        }

        /// <summary>
        /// Initialize everything
        /// </summary>
        protected override void Initialize()
        {
            rnd = new Random();
            timeMultipleD = 1;
            font1 = Content.Load<SpriteFont>("font1");

            input = new Input();

            running = false;
            menBut = false;
            backUp = false;
            arrowUp = false;

            currentMenu = 0;
            // Draw adds one to mode per frame until it reaches 0, so -300 gives the splash 300
            // drawn frames.
            mode = -300;

            r3d = new Render3D(GraphicsDevice);

            graphics.PreferredBackBufferHeight = scrH2;
            graphics.PreferredBackBufferWidth = scrW2;
            graphics.IsFullScreen = fullscreen;
            IsMouseVisible = true;
            graphics.ApplyChanges();

            // Created here because base.Initialize calls LoadContent, which calls objects.preLoad.
            objects = new ObjectHandler(this);

            this.IsFixedTimeStep = false;

            // Update calls audio.update every frame, so audio must exist before the first Update.
            audio = new Audio(this.Content);

            base.Initialize();
        }

        /// <summary>
        /// Creates a DXT1 render target whose sides are rounded up to multiples of 4, since DXT1
        /// stores pixels in 4x4 blocks. Sizes are truncated to int first. For example, 1281.7 by
        /// 720 becomes 1281 with remainder 1, so the target is 1284 by 720.
        /// </summary>
        public static RenderTarget2D CreateDXTRenderTarget(GraphicsDevice gd, float sX, float sY)
        {
            int fX = (int)sX;
            int fY = (int)sY;

            int modX = (int)sX % 4;
            if (modX != 0)
            {
                fX += 4 - modX;
            }

            int modY = (int)sY % 4;
            if (modY != 0)
            {
                fY += 4 - modY;
            }


            return new RenderTarget2D(gd, fX, fY, false, SurfaceFormat.Dxt1, DepthFormat.None);
        }

        /// <summary>
        /// Load content
        /// </summary>
        protected override void LoadContent()
        {
            alphaTest = Content.Load<Texture2D>("NewFolder1\\10");

            alpha = Content.Load<Effect>("alpha");
            anaglyph = Content.Load<Effect>("anaglyph");
            explosion = Content.Load<Effect>("explosion");
            shiny = Content.Load<Texture2D>("shiny");
            refl = new Reflection(shiny, this.GraphicsDevice);

            splash = Content.Load<Texture2D>("splash");
            splash2 = Content.Load<Texture2D>("splash2");
            logo = Content.Load<Texture2D>("logo");
            menBg = Content.Load<Texture2D>("menBg");
            menBg1 = Content.Load<Texture2D>("menBg1");
            menBg2 = Content.Load<Texture2D>("menBg2");
            menBg3 = Content.Load<Texture2D>("menBg3");

            sliderTex = Content.Load<Texture2D>("slideTex");
            pointerTex = Content.Load<Texture2D>("pointerTex");

            dot = Content.Load<Texture2D>("dot");

            bg = Content.Load<Texture2D>("farm3");

            buyTex = Content.Load<Texture2D>("buy");

            spriteBatch = new SpriteBatch(this.GraphicsDevice);

            spriteBatch2 = new SpriteBatch(this.GraphicsDevice);

            objects.preLoad(this);

            s = new Screen(this.GraphicsDevice);

            // The same message box shows "Press Start" on the title screen and "Loading" after
            // Start is pressed.
            m = new MessageBox("Press Start", new Vector2(scrW / 2, scrH - 100));

            // Skips the splash and title: marking the screen transition done and calling Start
            // puts the game straight into play.
            if (Game1.straightIn == true)
            {
                s.done = true;
                mode = 2;
                Start();
            }
        }

        /// <summary>
        /// Unload all content here
        /// </summary>
        protected override void UnloadContent()
        {
        }

        /// <summary>
        /// Begins play through objects.StartGame. Setting running lets Update run the game logic in
        /// mode 2.
        /// </summary>
        private void Start()
        {
            objects.StartGame();
            mode = 2;
            running = true;
        }

        /// <summary>
        /// Same as Start but goes through objects.RestartGame. The retry and lose menus use it.
        /// </summary>
        private void Restart()
        {
            objects.RestartGame();
            mode = 2;
            running = true;
        }

        /// <summary>
        /// Steps one storage-selector request through its three flags. With the guide closed, it
        /// starts the selector once. With the guide open after a call, it marks it shown; with the
        /// guide closed again after that, it marks it ended. Update calls this each frame until
        /// result completes or DeviceSelectorEnded is set.
        /// </summary>
        private void selectStorageDevice(PlayerIndex pi)
        {
            if (!Guide.IsVisible)
            {
                if (!DeviceSelectorCalled)
                {
                    try
                    {
                        // An exception leaves DeviceSelectorCalled false, so the call is tried
                        // again on the next frame.
                        result = StorageDevice.BeginShowSelector(pi, null, null); //If a signed in gamer is present initiate a device selector call
                        DeviceSelectorCalled = true;
                    }
                    catch
                    {
                    }
                }

                //If a device selector call had been initiated and is already shown
                if (DeviceSelectorShown)
                {
                    DeviceSelectorEnded = true;
                }

            }
            else
            {
                //Guide must be visible therefore device selector is already up and shown
                if (DeviceSelectorCalled)
                {
                    DeviceSelectorShown = true;
                }
            }
        }

        /// <summary>
        /// Allows the game to run logic such as updating the world,
        /// checking for collisions, gathering input, and playing audio.
        /// </summary>
        /// <param name="gameTime">Provides a snapshot of timing values.</param>
        protected override void Update(GameTime gameTime)
        {
            // Forgets the device when the controlling gamer signs out, so the title screen starts
            // storage selection again.
            if (device != null)
            {
                if (Gamer.SignedInGamers[pi] == null)
                {
                    device = null;
                }
            }

            // Converts this frame's time into 60 Hz frames for objects.Update. For example, 34 ms
            // gives 34 / 16.67 ≈ 2.04.
            timeMultipleU += (float)gameTime.ElapsedGameTime.TotalMilliseconds / (1000f / 60);
            audio.update((float)gameTime.ElapsedGameTime.TotalMilliseconds);

            // A requested sign-in has finished: return to the title state and begin choosing
            // storage.
            if (signingIn && Gamer.SignedInGamers[Game1.pi] != null)
            {
                mode = 0;
                signingIn = false;

                pickingStorage = true;
                deviceChosen = false;
            }

            // Storage is needed but no gamer is signed in, so request a one-player sign-in and
            // ignore any exception. The block below then continues without storage in this same
            // frame. The check above brings the game back to storage selection once someone signs
            // in.
            if (pickingStorage && Gamer.SignedInGamers[Game1.pi] == null)
            {
                signingIn = true;
                try
                {
                    Guide.ShowSignIn(1, false);
                }
                catch { }
            }

            // In trial mode, or with no gamer, storage is skipped. If the title screen was
            // waiting, this loads options, applies the 3D and volume settings and opens the main
            // menu (the demo variant in trial mode).
            if (Guide.IsTrialMode || Gamer.SignedInGamers[Game1.pi] == null)
            {
                if (pickingStorage)
                {
                    deviceChosen = true;
                    pickingStorage = false;
                    if (mode == 0)
                    {
                        // The 3D and audio menus later read and save settings through this opt
                        // instance.
                        opt = new Options();

                        r3d.mode = opt.r3dType;
                        r3d.separation = opt.seperation;
                        audio.VolumeChange(opt.musVol, opt.soundVol);
                        s.Reset();
                       
                        mode = 1;
                        if (Guide.IsTrialMode)
                        {
                            menu = MenuBuilder.BuildMenu(MenuBuilder.Menu_MainMenuDemo);
                        }
                        else
                        {
                            menu = MenuBuilder.BuildMenu(MenuBuilder.Menu_MainMenu);
                        }
                        currentMenu = MenuBuilder.Menu_MainMenu;
                    }
                }
            }
            else
            {
                // Signed in and not in trial mode: run the selector until it finishes.
                if (!deviceChosen)
                {
                    if (pickingStorage)
                    {
                        selectStorageDevice(Game1.pi);

                        //If device selector was shown before and its have completed
                        if (((result != null) && result.IsCompleted) || DeviceSelectorEnded)
                        {
                            try
                            {
                                device = StorageDevice.EndShowSelector(result);
                            }
                            catch { }
                            // Accepts the outcome unless a device came back that is not connected.
                            // A null device also lets the game continue, without storage.
                            if ((device != null && device.IsConnected) || device == null)
                            {
                                deviceChosen = true;
                                pickingStorage = false;

                                if (mode == 0)
                                {
                                    opt = new Options();

                                    r3d.mode = opt.r3dType;
                                    r3d.separation = opt.seperation;
                                    audio.VolumeChange(opt.musVol, opt.soundVol);
                                    s.Reset();
                                    mode = 1;
                                    if (Guide.IsTrialMode)
                                    {
                                        menu = MenuBuilder.BuildMenu(MenuBuilder.Menu_MainMenuDemo);
                                    }
                                    else
                                    {
                                        menu = MenuBuilder.BuildMenu(MenuBuilder.Menu_MainMenu);
                                    }
                                    currentMenu = MenuBuilder.Menu_MainMenu;
                                }
                            }
                        }
                    }
                }
            }



            ////update intro
            if (mode < 0)
            {
                // During the splash, Start on any of the four pads, or Enter, skips to the title
                // screen with an explosion and PlayMusic(-1). menBut starts false, so a button
                // already held at launch skips nothing until it has been released.
                GamePadState startPad = GamePad.GetState(PlayerIndex.One);
                if (startPad.Buttons.Start == ButtonState.Pressed || Keyboard.GetState().IsKeyDown(Keys.Enter))
                {
                    if (menBut == true)
                    {
                        mode = 0;
                        expl = new Explosion(explPos, 48);
                        menBut = false;
                        audio.PlayExplosionSound(0);
                        audio.PlayMusic(-1);
                    }
                }
                else
                {
                    if (GamePad.GetState(PlayerIndex.Two).Buttons.Start == ButtonState.Pressed)
                    {
                        if (menBut == true)
                        {
                            mode = 0;
                            expl = new Explosion(explPos, 48);
                            menBut = false;
                            audio.PlayExplosionSound(0);
                            audio.PlayMusic(-1);
                        }
                    }
                    else
                    {
                        if (GamePad.GetState(PlayerIndex.Three).Buttons.Start == ButtonState.Pressed)
                        {
                            if (menBut == true)
                            {
                                mode = 0;
                                expl = new Explosion(explPos, 48);
                                menBut = false;
                                audio.PlayExplosionSound(0);
                                audio.PlayMusic(-1);
                            }
                        }
                        else
                        {
                            if (GamePad.GetState(PlayerIndex.Four).Buttons.Start == ButtonState.Pressed)
                            {
                                if (menBut == true)
                                {
                                    mode = 0;
                                    expl = new Explosion(explPos, 48);
                                    menBut = false;
                                    audio.PlayExplosionSound(0);
                                    audio.PlayMusic(-1);
                                }
                            }
                            else
                            {
                                menBut = true;
                            }
                        }
                    }
                }

                // Update sees -1 on the last splash frame, before Draw raises mode to 0. So the
                // music also starts when the splash runs out on its own.
                if (mode == -1)
                {
                    audio.PlayMusic(-1);
                }

            }
            ////update opening
            if (mode == 0)
            {
                // Once the Start explosion has finished, go to the main menu if a connected device
                // exists. Otherwise, start storage selection with fresh selector flags; the
                // storage code above opens the menu when it ends.
                if (s.exploding == true& s.done == true)
                {
                    if (device != null && device.IsConnected)
                    {
                        s.Reset();
                        mode = 1;
                        if (Guide.IsTrialMode)
                        {
                            menu = MenuBuilder.BuildMenu(MenuBuilder.Menu_MainMenuDemo);
                        }
                        else
                        {
                            menu = MenuBuilder.BuildMenu(MenuBuilder.Menu_MainMenu);
                        }
                        currentMenu = MenuBuilder.Menu_MainMenu;
                    }
                    else
                    {
                        pickingStorage = true;

                        DeviceSelectorCalled = false;
                        DeviceSelectorShown = false;
                        DeviceSelectorEnded = false;
                        deviceChosen = false;
                    }
                }

                // Start on a pad makes that pad pi for the rest of the session, and Enter counts
                // as pad One. The screen explodes and "Loading" shows while storage is sorted out.
                if (GamePad.GetState(PlayerIndex.One).Buttons.Start == ButtonState.Pressed || Keyboard.GetState().IsKeyDown(Keys.Enter))
                {
                    if (menBut == true)
                    {
                        audio.menuSelect.Play(audio.soundVolume, 0, 0);
                        pi = PlayerIndex.One;
                        s.Explode();
                        m.text = "Loading";
                        firstLoad = true;
                        menBut = false;
                    }
                }
                else if (GamePad.GetState(PlayerIndex.Two).Buttons.Start == ButtonState.Pressed)
                {
                    if (menBut == true)
                    {
                        audio.menuSelect.Play(audio.soundVolume, 0, 0);
                        m.text = "Loading";
                        firstLoad = true;
                        pi = PlayerIndex.Two;
                        s.Explode();
                        menBut = false;
                    }
                }
                else if (GamePad.GetState(PlayerIndex.Three).Buttons.Start == ButtonState.Pressed)
                {
                    if (menBut == true)
                    {
                        audio.menuSelect.Play(audio.soundVolume, 0, 0);
                        m.text = "Loading";
                        firstLoad = true;
                        
                        pi = PlayerIndex.Three;
                        s.Explode();
                        menBut = false;
                    }
                }
                else if (GamePad.GetState(PlayerIndex.Four).Buttons.Start == ButtonState.Pressed)
                {
                    if (menBut == true)
                    {
                        audio.menuSelect.Play(audio.soundVolume, 0, 0);
                        pi = PlayerIndex.Four;
                        s.Explode();
                        m.text = "Loading";
                        firstLoad = true;
                        menBut = false;
                    }
                }
                else
                {
                    menBut = true;
                }
                // Clears Start in the Input object, so the title press is not seen by the menu
                // once Input.Update begins running in later modes.
                input.start.pressed = 0;
                input.start.ready = false;
            }
            ////update game
            else if (mode > 0)
            {
                // Input is not updated while the guide is open, so presses made in the guide do
                // not reach the game.
                pad = GamePad.GetState(pi);
                if (!Guide.IsVisible)
                {
                    input.Update(Keyboard.GetState(), Mouse.GetState(), pad, ObjectHandler.scroll);
                }
            }

            if (showBuyScreen == true)
            {
                // A opens the marketplace, but only when the guide is closed, and returns to the
                // title screen. B exits the game.
                if (input.A.pressed == 1)
                {
                    if (!Guide.IsVisible)
                    {
                        Guide.ShowMarketplace(Game1.pi);
                        menBut = true;
                        mode = 0;
                        running = false;
                        currentMenu = 0;
                        s.Reset();
                        showBuyScreen = false;
                    }
                }
                else if (input.B.pressed == 1)
                {
                    this.Exit();
                }
            }
            else
            {
                ////update menus
                if (currentMenu != 0)
                {
                    // menu.sliders is indexed like menu.items and holds null for items without a
                    // slider. Sideways stick movement changes the selected slider, and its value
                    // is applied at once, so the change is seen or heard before confirming.
                    if (menu.sliders[menu.selected] != null)
                    {
                        menu.sliders[menu.selected].Update(input.lStick.X);

                        if (currentMenu == MenuBuilder.Menu_3D || currentMenu == MenuBuilder.Menu_Game3D)
                        {
                            if (r3d.separation != menu.sliders[menu.selected].GetValue())
                            {
                                r3d.separation = menu.sliders[menu.selected].GetValue();
                            }
                        }
                        else if (currentMenu == MenuBuilder.Menu_Audio || currentMenu == MenuBuilder.Menu_GameAudio)
                        {
                            // In the audio menus, item 0 is the sound volume and item 1 the music
                            // volume. VolumeChange takes music first and sound second, and each
                            // call here passes -1 in place of the value it is not changing.
                            if (menu.selected == 0)
                            {
                                if (audio.soundVolume != menu.sliders[menu.selected].GetValue())
                                {
                                    audio.VolumeChange(-1, menu.sliders[menu.selected].GetValue());
                                }
                            }
                            else if (menu.selected == 1)
                            {
                                if (audio.musicVolume != menu.sliders[menu.selected].GetValue())
                                {
                                    audio.VolumeChange(menu.sliders[menu.selected].GetValue(), -1);
                                }
                            }
                        }
                    }

                    // A confirms. Start also confirms, except in pause mode, where it resumes. The
                    // A state is fully cleared so the press does not also act on the menu that
                    // MenuSelect opens.
                    if (input.A.pressed == 1)
                    {
                        if (menBut == true)
                        {
                            MenuSelect(true);
                            menBut = false;
                            input.A.pressed = 0;
                            input.A.hold = 0;
                            input.A.ready = false;
                            input.A.cancelHold = true;
                        }
                    }
                    else if (input.start.pressed == 1)
                    {
                        if (menBut == true)
                        {
                            if (mode == 3)
                            {
                                Unpause();
                            }
                            else
                            {
                                MenuSelect(true);
                            }
                            menBut = false;
                            input.start.pressed = 0;
                        }
                    }
                    else
                    {
                        menBut = true;
                    }

                    // B goes back through MenuSelect(false), once per press.
                    if (input.B.pressed == 1)
                    {
                        if (backUp == true)
                        {
                            MenuSelect(false);
                            backUp = false;
                            input.B.pressed = 0;
                        }
                    }
                    else
                    {
                        backUp = true;
                    }

                    // A stick value past 0.5 either way moves the selection by one and wraps
                    // around. With 5 items, moving back from item 0 gives 4, and moving on from
                    // item 4 gives 0.
                    if (input.lStick.Y < -0.5)
                    {
                        if (arrowUp == true)
                        {
                            audio.menuMove.Play(audio.soundVolume, 0, 0);
                            menu.selected -= 1;
                            if (menu.selected < 0)
                            {
                                menu.selected = menu.items.Length - 1;
                            }
                            arrowUp = false;
                        }
                    }
                    else if (input.lStick.Y > 0.5)
                    {
                        if (arrowUp == true)
                        {
                            audio.menuMove.Play(audio.soundVolume, 0, 0);
                            menu.selected += 1;
                            if (menu.selected >= menu.items.Length)
                            {
                                menu.selected = 0;
                            }
                            arrowUp = false;
                        }
                    }
                    else
                    {
                        arrowUp = true;
                    }
                }

                if (mode == 2)
                {
                    if (running == true)
                    {
                        objects.Update(input, timeMultipleU, (float)gameTime.ElapsedGameTime.TotalMilliseconds);

                        // While a level is being chosen, B returns to the main menu unless
                        // objects.makingFace is set.
                        if (objects.choosingLevel == true)
                        {
                            if (input.B.pressed == 1 && objects.makingFace == false)
                            {
                                audio.menuBack.Play(audio.soundVolume, 0, 0);

                                audio.PlayMusic(-1);
                                NewMenu(MenuBuilder.Menu_MainMenu);
                                mode = 1;
                            }
                        }

                        // Start, or the guide opening during play, pauses the game. It does not
                        // pause after a win, while making a face or while choosing a level.
                        // Vibration on the Thing at ObjectHandler.obj[2][0] is stopped so it does
                        // not run on during the pause.
                        if (input.start.pressed == 1 || (running == true && Guide.IsVisible == true))
                        {
                            if (backUp == true && objects.won == 0 && objects.makingFace == false && objects.choosingLevel == false)
                            {
                                running = false;
                                mode = 3;
                                NewMenu(MenuBuilder.Menu_Game);
                                input.start.pressed = 0;

                                ((Thing)ObjectHandler.obj[2][0]).vibrate.StopVib();
                            }
                            backUp = false;
                        }
                        else
                        {
                            backUp = true;
                        }
                    }
                }
                else
                {
                    // Outside play, keep the controlling pad's vibration off.
                    GamePad.SetVibration(pi, 0, 0);
                }

                // Play begins only when the screen transition is done, so the transition finishes
                // first.
                if (readytostart == true)
                {
                    if (s.done == true)
                    {
                        Start();
                        mode = 2;
                        readytostart = false;
                    }
                }

            }
            // Reset so the next Update measures only its own frame.
            timeMultipleU = 0;

            base.Update(gameTime);
        }

        /// <summary>
        /// Closes the menu and resumes play in mode 2.
        /// </summary>
        private void Unpause()
        {
            currentMenu = 0;
            mode = 2;
            running = true;
        }
        /// <summary>
        /// Handles a confirm (b true) or a back (b false) on the open menu. It plays the matching
        /// sound, then acts on currentMenu and menu.selected. Most branches end by opening another
        /// menu through NewMenu; the retry and level-select confirms return early and leave the
        /// menus closed.
        /// </summary>
        private void MenuSelect(bool b)
        {
            if (b)
            {
                audio.menuSelect.Play(audio.soundVolume, 0, 0);
            }
            else
            {
                audio.menuBack.Play(audio.soundVolume, 0, 0);
            }

            if (currentMenu == MenuBuilder.Menu_MainMenu || currentMenu == MenuBuilder.Menu_MainMenuDemo)//Main
            {
                if (b == true)
                {
                    ////start
                    if (menu.selected == 0)
                    {
                        // Start item: load level select, explode the screen and close the menu.
                        // Update starts play when the transition is done.
                        objects.LoadLevSel(false);
                        s.Explode();
                        currentMenu = 0;
                        readytostart = true;
                    }
                    ////graphics
                    else if (menu.selected == 1)
                    {
                        // Opens the 3D menu with its slider (item 4) at the current separation and
                        // the cursor on the current 3D mode.
                        NewMenu(MenuBuilder.Menu_3D);
                        menu.sliders[4].SetOffset(r3d.separation);
                        menu.selected = r3d.mode;
                    }
                    else if (menu.selected == 2)
                    {
                        NewMenu(MenuBuilder.Menu_Audio);
                        menu.sliders[0].SetOffset(audio.soundVolume);
                        menu.sliders[1].SetOffset(audio.musicVolume);
                    }
                    ////Quit
                    else if (menu.selected == 3)
                    {
                        NewMenu(MenuBuilder.Menu_Quit);
                    }
                    else if (menu.selected == 4)
                    {
                        // Item 4 opens the marketplace when the guide is closed and drops back to
                        // the title screen.
                        if (!Microsoft.Xna.Framework.GamerServices.Guide.IsVisible)
                        {
                            Microsoft.Xna.Framework.GamerServices.Guide.ShowMarketplace(Game1.pi);
                            menBut = true;
                            mode = 0;
                            currentMenu = 0;
                            s.Reset();
                        }
                    }
                }
                else
                {
                    // Back from the main menu returns to the title screen with a fresh explosion.
                    menBut = true;
                    mode = 0;
                    expl = new Explosion(explPos, 48);
                    currentMenu = 0;
                    s.Reset();
                }
            }
            else if (currentMenu == MenuBuilder.Menu_Game)//Pause
            {
                if (b == true)
                {
                    ////resume
                    if (menu.selected == 0)
                    {
                        Unpause();
                    }
                    else if (menu.selected == 1)
                    {
                        NewMenu(MenuBuilder.Menu_Game3D);
                        menu.sliders[4].SetOffset(r3d.separation);
                        menu.selected = r3d.mode;
                    }
                    else if (menu.selected == 2)
                    {
                        NewMenu(MenuBuilder.Menu_GameAudio);
                        menu.sliders[0].SetOffset(audio.soundVolume);
                        menu.sliders[1].SetOffset(audio.musicVolume);
                    }
                    else if (menu.selected == 3)
                    {
                        NewMenu(MenuBuilder.Menu_GameRetry);
                    }
                    else if (menu.selected == 4)
                    {
                        NewMenu(MenuBuilder.Menu_GameQuit);
                    }
                }
                else
                {
                    Unpause();
                }
            }
            else if (currentMenu == MenuBuilder.Menu_3D )//Graph
            {
                // Confirming one of items 0 to 3 chooses that 3D mode; item 4 is the separation
                // slider.
                if (menu.selected < 4)
                {
                    if (b == true)
                    {
                        r3d.mode = menu.selected;
                    }
                }
                // Confirm keeps the slider's separation and saves the options. Back restores the
                // saved separation, undoing the live slider changes made in Update.
                if (b == true)
                {
                    r3d.separation = menu.sliders[4].GetValue();
                    opt.Save(r3d, audio);
                }
                else
                {
                    r3d.separation = opt.seperation;
                }

                NewMenu(MenuBuilder.Menu_MainMenu);
            }
            else if (currentMenu == MenuBuilder.Menu_Quit)//Quit
            {
                // Only confirming item 0 exits; any other choice returns to the main menu.
                if (menu.selected == 0)
                {
                    if (b)
                    {
                        this.Exit();
                    }
                }
                NewMenu(MenuBuilder.Menu_MainMenu);
            }
            else if (currentMenu == MenuBuilder.Menu_GameRetry)//RestartLev
            {
                // Confirming item 0 restarts the level and returns early with no menu open.
                // Otherwise the pause menu reopens.
                if (menu.selected == 0)
                {
                    if (b)
                    {
                        Restart();
                        currentMenu = 0;
                        mode = 2;
                        return;
                    }
                }
                NewMenu(MenuBuilder.Menu_Game);
            }
            else if (currentMenu == MenuBuilder.Menu_GameQuit)//SelectLev
            {
                // Confirming item 0 resumes, loads level select and forces a garbage collection.
                // It then returns early without opening a menu.
                if (menu.selected == 0)
                {
                    if (b)
                    {
                        Unpause();
                        objects.LoadLevSel(true);
                        GC.Collect();
                        return;
                    }
                }
                NewMenu(MenuBuilder.Menu_Game);
            }
            else if (currentMenu == MenuBuilder.Menu_LoseMenu)//Fail
            {
                // Item 0 retries the level and item 1 goes to the main menu. Back changes nothing,
                // so the lose menu stays open.
                if (menu.selected == 0)
                {
                    if (b)
                    {
                        Restart();
                        currentMenu = 0;
                    }
                }
                if (menu.selected == 1)
                {
                    if (b)
                    {
                        NewMenu(MenuBuilder.Menu_MainMenu);
                        mode = 1;
                    }
                }
            }
            else if (currentMenu == MenuBuilder.Menu_Game3D)//Graph 2
            {
                if (menu.selected < 4)
                {
                    if (b == true)
                    {
                        r3d.mode = menu.selected;
                    }
                }
                if (b == true)
                {
                    r3d.separation = menu.sliders[4].GetValue();
                    opt.Save(r3d, audio);
                }
                else
                {
                    r3d.separation = opt.seperation;
                }

                NewMenu(MenuBuilder.Menu_Game);
            }
            else if (currentMenu == MenuBuilder.Menu_WinMenu)//Win
            {
                // Items 0 and 1 both call Start, and item 2 goes to the main menu. Back leaves the
                // win menu open.
                if (menu.selected == 0)
                {
                    if (b)
                    {
                        Start();
                        currentMenu = 0;
                    }
                }
                if (menu.selected == 1)
                {
                    if (b)
                    {
                        Start();
                        currentMenu = 0;
                    }
                }
                if (menu.selected == 2)
                {
                    if (b)
                    {
                        NewMenu(MenuBuilder.Menu_MainMenu);
                        mode = 1;
                    }
                }
            }
            else if (currentMenu == MenuBuilder.Menu_Audio)//Vol
            {
                // Confirm applies both sliders (music is slider 1, sound is slider 0) and saves.
                // Back restores the saved volumes.
                if (b == true)
                {
                    audio.VolumeChange(menu.sliders[1].GetValue(), menu.sliders[0].GetValue());
                    opt.Save(r3d, audio);
                }
                else
                {
                    audio.VolumeChange(opt.musVol, opt.soundVol);
                }

                NewMenu(MenuBuilder.Menu_MainMenu);
            }
            else if (currentMenu == MenuBuilder.Menu_GameAudio)//Vol 2
            {
                if (b == true)
                {
                    audio.VolumeChange(menu.sliders[1].GetValue(), menu.sliders[0].GetValue());
                    opt.Save(r3d, audio);
                }
                else
                {
                    audio.VolumeChange(opt.musVol, opt.soundVol);
                }

                NewMenu(MenuBuilder.Menu_Game);
            }
        }
        /// <summary>
        /// Opens menu i. A main-menu request becomes the demo main menu in trial mode, and showing
        /// either main menu also resets the screen s.
        /// </summary>
        private void NewMenu(int i)
        {
            if (i == MenuBuilder.Menu_MainMenu && Guide.IsTrialMode)
            {
                i = MenuBuilder.Menu_MainMenuDemo;
            }

            if (i == MenuBuilder.Menu_MainMenu || i == MenuBuilder.Menu_MainMenuDemo)
            {
                s.Reset();
            }

            menu = MenuBuilder.BuildMenu(i);
            currentMenu = i;
        }
        /// <summary>
        /// Stops the object updates and opens the win menu. mode is left as it was, so Draw keeps
        /// showing the objects under the menu. Lose does the same with the lose menu.
        /// </summary>
        public void Win()
        {
            running = false;
            NewMenu(MenuBuilder.Menu_WinMenu);
        }
        private void Lose()
        {
            running = false;
            NewMenu(MenuBuilder.Menu_LoseMenu);
        }

        /// <summary>
        /// This is called when the game should draw itself.
        /// </summary>
        /// <param name="gameTime">Provides a snapshot of timing values.</param>
        protected override void Draw(GameTime gameTime)
        {
            // Counts elapsed time in 30 Hz frames; for example, 34 ms gives about 1.02. It is
            // reset at the end of Draw.
            timeMultipleD += (float)gameTime.ElapsedGameTime.TotalMilliseconds / (1000f / 30);

            GraphicsDevice.SetRenderTarget(null);
            GraphicsDevice.Clear(Color.Black);

            // spriteBatch2 is rebuilt every frame before Render3D draws with it.
            spriteBatch2.Dispose();
            spriteBatch2 = new SpriteBatch(this.GraphicsDevice);

            // The sky scrolls 2 pixels per drawn frame, but only while r3d.mode is below 2. It
            // wraps after one texture width: with a 1024-wide texture, an offset of 1026 becomes
            // 2.
            if (r3d.mode < 2)
            {
                bgOffset += 2;
            }
            if (bgOffset > bg.Width)
            {
                bgOffset -= bg.Width;
            }

            // The sky is drawn from the title screen onward and tinted red-brown once
            // ObjectHandler.hasBeenNuked is set. Copies at -2, -1, 0 and +1 texture widths from
            // bgOffset keep the screen covered while it scrolls.
            Color col = Color.White;
            if (mode >= 0)
            {
                if (ObjectHandler.hasBeenNuked == true)
                {
                    col = new Color(160, 60, 30);
                }

                if (skyAlph < 1)
                {
                    skyAlph += 0.01f;
                }
                
                r3d.AddTex(bg, -60, new Vector2(bgOffset, 0), 1, col, skyAlph, 0, Vector2.Zero, false);
                r3d.AddTex(bg, -60, new Vector2(bgOffset - bg.Width, 0), 1, col, skyAlph, 0, Vector2.Zero, false);
                r3d.AddTex(bg, -60, new Vector2((bgOffset + bg.Width), 0), 1, col, skyAlph, 0, Vector2.Zero, false);
                r3d.AddTex(bg, -60, new Vector2((bgOffset - bg.Width * 2), 0), 1, col, skyAlph, 0, Vector2.Zero, false);
            }

            ////render
            if (showBuyScreen == true)
            {
                r3d.AddTex(buyTex, 0, new Vector2(0, 0), 1, Color.White, 1, 0, Vector2.Zero, false);
            }
            else
            {
                if (mode == 0)
                {
                    // On the title screen, the screen effect s is drawn on the explosion's first
                    // step and again from step 21. The explosion itself is drawn for its first 60
                    // steps, and the message shows once s is no longer exploding.
                    if (expl.step == 1)
                    {
                        s.Draw(r3d, Game1.dot);
                    }
                    r3d.AddTex(logo, -10, new Vector2((scrW - logo.Width)/2, 150));
                    if (expl.step < 60)
                    {
                        expl.Draw(r3d, ObjectHandler.expTex, ObjectHandler.smkTex);
                    }
                    if (expl.step > 20)
                    {
                        s.Draw(r3d, Game1.dot);
                        if (s.exploding == false)
                        {
                            m.Draw(r3d, font1);
                        }
                    }
                }
                else
                {
                    if (mode > 1)
                    {
                        objects.Draw(r3d, Game1.dot, font1);
                    }
                    else if (mode == 1)
                    {
                        // The main menu shows the screen effect and logo. It also hides "Loading"
                        // and resets the message for the next return to the title screen.
                        s.Draw(r3d, Game1.dot);
                        r3d.AddTex(logo, -10, new Vector2((scrW - logo.Width) / 2, 150));
                        
                        firstLoad = false;
                        m.text = "Press Start";
                    }

                    // currentMenu 0 means there is no menu to draw.
                    if (currentMenu > 0)
                    {
                        menu.Draw(r3d, font1, Game1.menBg, Game1.sliderTex, Game1.pointerTex);
                    }
                }

                if (firstLoad)
                {
                    m.Draw(r3d, font1);
                }

                // The reflection is drawn only after objects has cleared firstFrame.
                if (objects.firstFrame == false)
                {
                    refl.Draw(r3d);
                }

                // Splash timing runs on drawn frames, since mode goes up by one per Draw. splash2
                // fades in from mode -240 to -120 and out again by 0, with alpha 0.5 at -180.
                // splash fades in from -210 to -120, holds until -30, then fades out, for example
                // to 0.5 at -15.
                if (mode < 0)
                {
                    mode++;
                    float a = 0;
                    if (mode < -120)
                    {
                        a = (float)(240 + mode) / 120;
                    }
                    else
                    {
                        a = -(float)mode / 120;
                    }
                    r3d.AddTex(splash2, 0, new Vector2(scrW / 2, scrH / 2), 0.5f, Color.White, a, 0, new Vector2(splash2.Width / 2, splash2.Height / 2));

                    a = 0;
                    if (mode < -210)
                    {
                        a = 0;
                    }
                    else if (mode < -120)
                    {
                        a = (float)(210 + mode) / 90;
                    }
                    else if (mode < -30)
                    {
                        a = 1;
                    }
                    else
                    {
                        a = -(float)mode / 30;
                    }

                    r3d.AddTex(splash, 0, new Vector2(scrW / 2, scrH / 2), 0.5f, Color.White, a, 0, new Vector2(splash.Width / 2, splash.Height / 2));

                    // When the splash ends on its own, the title explosion starts here.
                    if (mode == 0)
                    {
                        expl = new Explosion(explPos, 48);
                        audio.PlayExplosionSound(0);
                    }
                }

            }

            // Render3D draws everything queued above in one pass, given objects.scroll2.
            r3d.Draw(spriteBatch2, this.GraphicsDevice, objects.scroll2);

            // Shades the outer 10% of a 1280x720 screen to show the title-safe area: 72 pixels at
            // top and bottom, 128 at the sides.
            if (titleSafe)
            {
                Color col2 = Color.White * 0.5f;

                spriteBatch.Begin();
                spriteBatch.Draw(dot, new Rectangle(0, 0, 1280, 72), col2);
                spriteBatch.Draw(dot, new Rectangle(0, 648, 1280, 72), col2);
                spriteBatch.Draw(dot, new Rectangle(0, 0, 128, 720), col2);
                spriteBatch.Draw(dot, new Rectangle(1152, 0, 128, 720), col2);
                spriteBatch.End();
            }

            // Reset so the next Draw measures only its own frame.
            timeMultipleD = 0;
            base.Draw(gameTime);
        }
    }
}
