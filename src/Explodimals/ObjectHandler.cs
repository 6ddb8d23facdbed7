/*
 * Runs the game's screens and level play: a loading sequence, the face designer, a scrolling
 * level-select map, the credits level, and a physics-driven level in which a player Thing rolls,
 * jumps and throws bombs to reach cake targets. Objects live in the static jagged array obj, with
 * one bucket per name in types (polygons, bombs, things) and the player at obj[2][0]. Farseer
 * bodies drive object positions, and Draw reads the same arrays. Update and Draw share state such
 * as iLoading, won, butAlph and scroll. Two content managers are swapped so that each load
 * disposes the other set of textures, and winning a level updates per-level progress, unlocks and
 * the saved status.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using System.Xml.Serialization;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using FarseerPhysics.Dynamics;
using FarseerPhysics.Common;
using FarseerPhysics.Factories;
using FarseerPhysics.Collision;
using FarseerPhysics.Collision.Shapes;

namespace Explodimals
{
    /// <summary>
    /// Much of the state is static (obj, world, scroll, levSize, materials, animals, several
    /// textures), so it is shared by every instance and can be read by the game object classes.
    /// Instance fields hold screen, progress and input-timing state.
    /// </summary>
    class ObjectHandler
    {
        /// <summary>
        /// Set once the right stick is pushed on a level whose index is above 1. While it is false,
        /// the loading screens show the right-stick hint for those levels.
        /// </summary>
        public bool TipShown = false;
        /// <summary>
        /// Set by every level load. The next game Update zeroes the timer, skips the physics step
        /// and clears it. While it is set, left-stick steering is also ignored.
        /// </summary>
        public bool firstFrame = false;
        /// <summary>
        /// Update adds one per call until it reaches 100, then leaves it there.
        /// </summary>
        public static float playerNoiseTime = 0;
        /// <summary>
        /// Index into animals of the first animal whose mouth equals the player face's mouth, or 21
        /// when none matches. LoadLevel and LoadCredits set it.
        /// </summary>
        public static int playerNoise = 0;
        /// <summary>
        /// Reset to 0 when the credits load. In the credits update, while it is above 40, moving
        /// credit Things are retired and it is decremented for each one until it is back to 40.
        /// </summary>
        public static int numCredits = 0;

        public static Vector2 gravity = new Vector2(0, 2.4f);
        public static float airResist = 0.94f;
        /// <summary>
        /// Factor applied to the player's body mass in InitialisePhysics. Every other Thing instead
        /// gets the square root of its mass.
        /// </summary>
        public static float playerMass = 4f;
        /// <summary>
        /// Set when a non-quiet bomb explodes. While it is true, each Thing's velocity at the blast
        /// is held in a separate field and decayed. That velocity is written back to the bodies
        /// when polysToFinish reaches zero, and the flag is then cleared.
        /// </summary>
        bool BEENASPLOSION;

        /// <summary>
        /// Update clears this every game frame and sets it again only in the branch where
        /// polysToFinish is zero. It is therefore true only on frames with no blast work pending.
        /// </summary>
        public static bool okayToExplode = false;

        /// <summary>
        /// Frames since the player last had a usable upward contact. Contact analysis sets it to 0
        /// and each jump impulse sets it to 23. A jump can start or continue only while it is below
        /// 25.
        /// </summary>
        int jumpTime;
        /// <summary>
        /// True while the player touches a body whose restitution is at least 0.89. It lets a jump
        /// impulse apply even when the player is already rising fast, and it is cleared after more
        /// than 10 frames without contact analysis.
        /// </summary>
        bool bouncing;
        Game1 ggg;

        public static int pixels = 0;

        /// <summary>
        /// Holds the in-game textures. This manager and levSelContent are swapped: each reload
        /// disposes one and builds the other from the same service provider and root directory, so
        /// textures loaded through a disposed manager must not be drawn afterwards.
        /// </summary>
        Microsoft.Xna.Framework.Content.ContentManager levContent;
        /// <summary>
        /// Holds the five level-select page backgrounds loaded by reLoadLevSel.
        /// </summary>
        Microsoft.Xna.Framework.Content.ContentManager levSelContent;
        /// <summary>
        /// Recreated for every level load by InitialisePhysics. Every body of the objects in obj
        /// belongs to it.
        /// </summary>
        public static World world;

        /// <summary>
        /// Closed boundary body built around the level in InitialisePhysics.
        /// </summary>
        Body edges;
        /// <summary>
        /// Index into levels of the level nearest the level-select marker, or -1 when none is
        /// within 100 pixels. During play it selects the level's tips and its progress entry, so it
        /// must stay valid after a level is chosen.
        /// </summary>
        int levelIndex = -1;

        /// <summary>
        /// Copy of the current level's size, written by LoadLevel and LoadCredits.
        /// </summary>
        public static Vector2 levSize;
        Game1 game1;
        Menu[] m;

        /// <summary>
        /// Bucket names for obj. An object's runtime class name picks its bucket, so index 0 holds
        /// Polygon, 1 holds Bomb and 2 holds Thing. The add and remove helpers skip objects of any
        /// other class name.
        /// </summary>
        public static string[] types = { "Polygon", "Bomb", "Thing" };
        /// <summary>
        /// One array per entry in types. Arrays are replaced rather than grown whenever an object
        /// is added or removed, so a held reference to a bucket goes stale after any change.
        /// </summary>
        public static GameObject[][] obj;
        Polygon[] polys;
        Bomb[] bombs;
        Level level;

        public static int numTypes = 0;

        bool designing = false;
        
        /// <summary>
        /// Top-left corner of the view in level pixels. calcScroll moves it and Scroll clamps it.
        /// </summary>
        public static Vector2 scroll = new Vector2(0, 0);
        /// <summary>
        /// Copy of scroll with screen shake added. Game objects and the cake animation are drawn
        /// with this offset.
        /// </summary>
        public Vector2 scroll2 = new Vector2(0, 0);
        /// <summary>
        /// Update and Draw test iLoading first, then makingFace, then choosingLevel. The level
        /// itself plays only when none of these is active.
        /// </summary>
        public bool makingFace = false;
        FaceDesigner faceMaker;
        public bool choosingLevel = false;


        /// <summary>
        /// One entry per level: 10 in trial mode and 100 otherwise, 20 per setting, in setting
        /// order.
        /// </summary>
        LevelSelectLevel[] levels;
        /// <summary>
        /// Level-select page being shown (settings 0 to 4). It also picks the page music and the
        /// random face style.
        /// </summary>
        public int levSelScreen;
        /// <summary>
        /// Frames left of a white full-screen flash. Draw uses flash / 6 as the alpha and counts it
        /// down, so a value of 6 starts fully opaque.
        /// </summary>
        public static int flash = 0;
        /// <summary>
        /// Level time in milliseconds. It advances by timeMultilple × 1000 / 60 per frame only
        /// while won is 0, so 60 frames at multiplier 1 add 1000.
        /// </summary>
        float timer;
        /// <summary>
        /// Bombs thrown in this level. It is a float so that the nuclear bomb can set it to
        /// infinity, which fails every star test.
        /// </summary>
        float bombsUsed;
        /// <summary>
        /// 0 while playing. It is set to 1 on the frame the last cake is reached, then Update
        /// raises it by one per frame up to winFade as the win screen fades in. Draw moves it one
        /// past winFade after freeing the polygon textures.
        /// </summary>
        public int won = 0;
        /// <summary>
        /// Length of the win-screen fade in frames. When won reaches it, physics stepping and
        /// object updates stop.
        /// </summary>
        float winFade = 60;
        /// <summary>
        /// Highest setting that holds an unlocked level. Pages above it cannot be reached, and at 3
        /// or more the left trigger bomb is enabled.
        /// </summary>
        int settingsUnlocked;
        Setting[] settings;
        /// <summary>
        /// Loading state machine. -1 means idle. 1 and 3 wait one frame and become 2 and 4; 2 runs
        /// Load and 4 runs LoadLevel, and both then go to 99. 99 waits for A, straightIn or
        /// choosingLevel and then returns to -1. 5 returns to -1 on the next Update. Any value
        /// above -1 makes Draw show a loading screen.
        /// </summary>
        public int iLoading = -1;

        public static Texture2D bomb;
        Texture2D bombm1;
        Texture2D bombm2;
        Texture2D bombn;


        /// <summary>
        /// Number of face-part choices passed to the face designer: 4 plus half the starred levels.
        /// For example, 7 stars give 4 + 3 = 7.
        /// </summary>
        int faceUnlocked;
        /// <summary>
        /// Set when a win unlocks more face parts. It shows a pulsing face and Y prompt on the
        /// level-select map until Y opens the designer.
        /// </summary>
        bool newUnlocks = false;

        /// <summary>
        /// Win-screen queue flags. unlockedManual and unlockedNuclear use 1 for pending and 2 for
        /// shown. unlockedFaceParts holds the negated part index while pending and the positive
        /// index while its screen is shown.
        /// </summary>
        int unlocked = 1;
        int unlockedManual = 0;
        int unlockedFaceParts = 0;
        int unlockedNuclear = 0;

        /// <summary>
        /// Frame counters that animate the face-parts win screen: blinktime drives the eye swap and
        /// mouthtime drives the mouth swap.
        /// </summary>
        int blinktime = 0;
        int mouthtime = 0;

        /// <summary>
        /// Whether Draw shows the tutorial graphics for the current level. Loads set it for levels
        /// 0, 1, 2, 13 and 20, and it is cleared when the player does what the tip shows.
        /// </summary>
        bool showtip = false;
        Tip levName;

        MessageBox msg_loading = new MessageBox("Loading...", new Vector2(Game1.scrW / 2, Game1.scrH - 100), true);
        MessageBox msg_rstick = new MessageBox("Use the right stick to aim your bombs", new Vector2(Game1.scrW / 2 - 250, Game1.scrH - 220), true, 0.5f);
        MessageBox msg_level = new MessageBox("", new Vector2(Game1.scrW / 2, 100), true);

        /// <summary>
        /// Frames A has been held during the current jump, limited to a 16-frame window. Leaving a
        /// loading screen sets it to 16, so the A press that dismissed the screen cannot start a
        /// jump until A is released.
        /// </summary>
        int canJump;

        bool LevelChanged = false;

        /// <summary>
        /// Set when a nuclear bomb explodes. Afterwards, small explosions appear at random on
        /// Things and along the bottom screen edge, and the cake pickup animation is darkened.
        /// </summary>
        public static bool hasBeenNuked = false;

        /// <summary>
        /// Index into cake of the cake shown in the pickup animation, or -1 when no animation is
        /// running.
        /// </summary>
        int bigCake;
        float bigCakesize;
        Vector2 bigCakePos;

        /// <summary>
        /// Pulsing alpha shared by every prompt. Each screen runs its own up-and-down ramp on it
        /// with different limits, so loads reset it to 0 and set butAlphUp.
        /// </summary>
        float butAlph = 1;
        Texture2D[] materialTex;

        public static Texture2D burnTex;
        public static Material[] materials;
        public Texture2D flashTex;
        public static Texture2D grass;
        public static Texture2D expTex;
        public static Texture2D smkTex;

        /// <summary>
        /// Live explosion effects. AddObject grows the array, and Update removes entries by their
        /// step counts.
        /// </summary>
        public Explosion[] explosions;

        public Texture2D loading;
        public Texture2D loading2;

        public static Texture2D pressA;
        public static Texture2D jumpArrow;
        public static Texture2D pressB;
        public static Texture2D pressY;
        public static Texture2D lStick;
        public static Texture2D rStick;
        public static Texture2D rTrig;
        public static Texture2D locked;

        Texture2D arrowTex;
        Texture2D[] cake;

        Texture2D levSelLock;
        Texture2D levSelNew;
        Texture2D levSelDone;
        Texture2D levSelStar;

        Texture2D[] levSelTex;

        Texture2D levSelLevTex0;
        Texture2D levSelLevTex1;
        Texture2D levSelAv;
        Texture2D levSelEyes;

        Texture2D cross;

        Vector2 levSelPos;
        /// <summary>
        /// Marker velocity on the level-select map in pixels per frame. levSelRotSp is extra
        /// rotation that applies for one frame while a page slides.
        /// </summary>
        Vector2 levSelSpeed;
        float levSelRotSp;

        Arrow arrow;

        Texture2D win1;
        Texture2D win2;
        Texture2D winManual;
        Texture2D winFace;
        Texture2D winNuclear;
        Texture2D playerMarker;

        /// <summary>
        /// Crosshair state. crosshairOn is set each frame the right stick is pushed past 0.5.
        /// crosshairAlpha fades by 0.1 per frame. crosshairPos is the offset from the player to the
        /// aim point.
        /// </summary>
        bool crosshairOn = false;
        float crosshairAlpha = 0;
        Vector2 crosshairPos;
        Texture2D crosshair;
        float markerRot = 0;
        Color markerCol = Color.Yellow;
        bool markercolDirection = false;
        float markerAlph = 0.2f;
        bool markerAlphUp = true;

        bool star = false;

        /// <summary>
        /// The 21-animal table built in preLoad. A Thing's animal index picks its face, and the
        /// player's matching index picks its sound.
        /// </summary>
        public static Animal[] animals;

        Thing levSelThing;
        /// <summary>
        /// 0 while the page is still. Otherwise it is the horizontal slide offset in pixels:
        /// positive while moving to the previous page, negative while moving to the next. It steps
        /// by 40 per frame.
        /// </summary>
        int movingLevSel = 0;

        /// <summary>
        /// Scratch buffer sized at four bytes per texel of burnTex. It is recreated with every
        /// in-game asset load.
        /// </summary>
        public static byte[] bBurn;

        bool butAlphUp = true;

        /// <summary>
        /// Info for the level under the marker. Its name labels the level and the loading screen,
        /// and its cake, time and bomb values are drawn while loading.
        /// </summary>
        LevelInfo levInfo;

        float faceRot = 0;

        Arrow levSelArrowL;
        Arrow levSelArrowR;

        /// <summary>
        /// True while the credits level is loaded. It changes restart, the win sequence and
        /// drawing.
        /// </summary>
        bool credits = false;

        /// <summary>
        /// Set by a first-time win that leaves every level at state 2 or higher. Dismissing the win
        /// screen then leads to the credits, or to the buy screen in trial mode.
        /// </summary>
        bool showCredits = false;
        /// <summary>
        /// True once every level has state 2 or more. It lets the marker roll off the right edge of
        /// the last page into the credits, and Draw then shows the right arrow there.
        /// </summary>
        bool canGotoCredits = false;

        /// <summary>
        /// True once every level has state 3. It enables the RB nuclear bomb.
        /// </summary>
        bool nuclear = false;

        /// <summary>
        /// Blast work left on polygons. A blast sets it to minus the bomb's polysChanged, the next
        /// frame flips it positive, and then Bomb.Explode2 runs once per frame until it reaches 0.
        /// </summary>
        int polysToFinish;

        /// <summary>
        /// Sets up the object buckets and loads the loading-screen and button-prompt textures
        /// through the game's main content manager. All other assets come from preLoad, LoadContent
        /// and LoadInGameAssets.
        /// </summary>
        public ObjectHandler(Game1 g)
        {
            // numTypes is static and set only here. AddObject, RemoveAll and every bucket loop
            // therefore depend on a handler having been constructed first.
            numTypes = types.Length;
            obj = new GameObject[numTypes][];

            explosions = new Explosion[0];

            game1 = g;
            loading = g.Content.Load<Texture2D>("loading");
            pressA = g.Content.Load<Texture2D>("press");
            pressB = g.Content.Load<Texture2D>("pressB");
            pressY = g.Content.Load<Texture2D>("pressY");
            rStick = g.Content.Load<Texture2D>("rStick");
            rTrig = g.Content.Load<Texture2D>("pressRT");
            lStick = g.Content.Load<Texture2D>("lStick");

            jumpArrow = g.Content.Load<Texture2D>("jumpArrow");

            // The handler starts in level-select mode. StartGame sets iLoading so that the
            // following Updates run Load.
            choosingLevel = true;
        }

        /// <summary>
        /// Switches content from in-game to level select. It copies the player's current face onto
        /// the marker, builds a fresh levSelContent, disposes levContent (which unloads every
        /// in-game texture loaded through it) and loads the page backgrounds levsel0 to levsel4.
        /// </summary>
        public void reLoadLevSel()
        {
            if (levSelThing != null)
            {
                levSelThing.face = faceMaker.currentFace;
            }
            // The new manager is built before levContent is disposed because its service provider
            // and root directory are read from levContent.
            levSelContent = new Microsoft.Xna.Framework.Content.ContentManager(levContent.ServiceProvider, levContent.RootDirectory);
            levContent.Dispose();
            levSelTex = new Texture2D[5];
            for (int i = 0; i < 5; i++)
            {
                levSelTex[i] = levSelContent.Load<Texture2D>("levsel" + i);
            }

            // Update stops the song when a nuclear bomb explodes, and the credits play track -1.
            // The page music is restarted only in those two cases.
            if (hasBeenNuked || credits)
            {
                Game1.audio.PlayMusic(levSelScreen);
            }
        }

        /// <summary>
        /// The reverse of reLoadLevSel. It disposes levContent, builds a new one from
        /// levSelContent's provider and root, and then disposes levSelContent, unloading the page
        /// backgrounds. It then loads the shared in-game textures and the parallax layers of
        /// setting s only, so only settings[s] has layers from the live manager afterwards.
        /// </summary>
        public void LoadInGameAssets(int s)
        {

            levContent.Dispose();
            levContent = new Microsoft.Xna.Framework.Content.ContentManager(levSelContent.ServiceProvider, levSelContent.RootDirectory);
            levSelContent.Dispose();

            flashTex = levContent.Load<Texture2D>("dot");
            grass = levContent.Load<Texture2D>("grass");
            // cake[0] comes from the main content manager in preLoad and survives these swaps.
            // cake2 and cake3 are reloaded here on every level load.
            cake[1] = levContent.Load<Texture2D>("cake2");
            cake[2] = levContent.Load<Texture2D>("cake3");
            bomb = levContent.Load<Texture2D>("bomb");
            bombm1 = levContent.Load<Texture2D>("bombm1");
            bombm2 = levContent.Load<Texture2D>("bombm2");
            bombn = levContent.Load<Texture2D>("bombn");

            win1 = levContent.Load<Texture2D>("win1");
            winManual = levContent.Load<Texture2D>("winM");
            winFace = levContent.Load<Texture2D>("winF");
            winNuclear = levContent.Load<Texture2D>("winN");
            cross = levContent.Load<Texture2D>("cross");
            playerMarker = levContent.Load<Texture2D>("ring");
            crosshair = levContent.Load<Texture2D>("crosshair");

            // Because of the i == s test, only setting s is filled. Values 0 to 4 load the farm,
            // woods, circus, snow or jungle layers, and any other s loads none.
            for (int i = 0; i < settings.Length; i++)
            {
                if(i == s)
                switch (i)
                {
                    case 0:
                        settings[0].layers = new bgLayer[3];
                        settings[0].layers[0] = new bgLayer(levContent.Load<Texture2D>("farm3"), -50, 3, 0.5f);
                        settings[0].layers[1] = new bgLayer(levContent.Load<Texture2D>("farm2"), -30, 1, 0);
                        settings[0].layers[2] = new bgLayer(levContent.Load<Texture2D>("farm1"), -20, 1, 0);
                        break;

                    case 1:
                        settings[1].layers = new bgLayer[3];
                        settings[1].layers[0] = new bgLayer(levContent.Load<Texture2D>("woods3"), -50, 0, 0.5f);
                        settings[1].layers[1] = new bgLayer(levContent.Load<Texture2D>("woods2"), -20, 2, 0);
                        settings[1].layers[2] = new bgLayer(levContent.Load<Texture2D>("woods1"), -10, 2, 0);
                        break;

                    case 2:
                        settings[2].layers = new bgLayer[3];
                        settings[2].layers[0] = new bgLayer(levContent.Load<Texture2D>("circus3"), -50, 0, 0);
                        settings[2].layers[1] = new bgLayer(levContent.Load<Texture2D>("circus2"), -20, 1, 0);
                        settings[2].layers[2] = new bgLayer(levContent.Load<Texture2D>("circus1"), -10, 3, 0);
                        break;

                    case 3:
                        settings[3].layers = new bgLayer[3];
                        settings[3].layers[0] = new bgLayer(levContent.Load<Texture2D>("snow3"), -30, 2, 0.5f);
                        settings[3].layers[1] = new bgLayer(levContent.Load<Texture2D>("snow2"), -20, 1, 0);
                        settings[3].layers[2] = new bgLayer(levContent.Load<Texture2D>("snow1"), -10, 1, 0);
                        break;

                    case 4:
                        settings[4].layers = new bgLayer[3];
                        settings[4].layers[0] = new bgLayer(levContent.Load<Texture2D>("jungle3"), -30, 2, 0.5f);
                        settings[4].layers[1] = new bgLayer(levContent.Load<Texture2D>("jungle2"), -20, 1, 0);
                        settings[4].layers[2] = new bgLayer(levContent.Load<Texture2D>("jungle1"), -10, 2, 0);
                        break;
                }
            }
            // Both values are static. The buffer holds four bytes per texel, so a 64 by 64 texture
            // gives 16384 bytes.
            burnTex = levContent.Load<Texture2D>("burn2");
            bBurn = new byte[burnTex.Width * burnTex.Height * 4];
        }

        /// <summary>
        /// Creates levContent and empties every obj bucket. It loads the explosion, cake, arrow and
        /// level-select marker textures through the main content manager, so they outlive the
        /// manager swaps. It then builds the five setting shells, the eleven materials and the
        /// 21-entry animal table, and finally creates the face designer.
        /// </summary>
        public void preLoad(Game1 g)
        {
            // reLoadLevSel and LoadInGameAssets both read and dispose levContent, so it must exist
            // before either of them runs.
            levContent = new Microsoft.Xna.Framework.Content.ContentManager(g.Content.ServiceProvider, g.Content.RootDirectory);
            int i;
            for (i = 0; i < numTypes; i++)
            {
                obj[i] = new GameObject[0];
            }

            expTex = g.Content.Load<Texture2D>("expl");
            smkTex = g.Content.Load<Texture2D>("smkTex");

            cake = new Texture2D[3];
            cake[0] = g.Content.Load<Texture2D>("cake");
            arrowTex = g.Content.Load<Texture2D>("arrow");

            locked = g.Content.Load<Texture2D>("locked");

            levSelLevTex0 = g.Content.Load<Texture2D>("lev0");
            levSelLevTex1 = g.Content.Load<Texture2D>("lev1");
            levSelLock = g.Content.Load<Texture2D>("levLock");
            levSelNew = g.Content.Load<Texture2D>("levNew");
            levSelDone = g.Content.Load<Texture2D>("levDone");
            levSelStar = g.Content.Load<Texture2D>("levStar");

            // Each setting starts with an empty three-slot layer array. LoadInGameAssets fills the
            // slots of the setting being played.
            settings = new Setting[5];
            settings[0] = new Setting("farm");
            settings[0].layers = new bgLayer[3];
 
            settings[1] = new Setting("woods");
            settings[1].layers = new bgLayer[3];
  
            settings[2] = new Setting("circus");
            settings[2].layers = new bgLayer[3];

            settings[3] = new Setting("snow");
            settings[3].layers = new bgLayer[3];

            settings[4] = new Setting("jungle");
            settings[4].layers = new bgLayer[3];

            // The fourteen material textures are the files 0 to 13 in NewFolder1. Each is used by
            // exactly one material, and four of the materials take two textures.
            materials = new Material[11];
            materialTex = new Texture2D[14];
            for (int j = 0; j < materialTex.Length; j++)
            {
                materialTex[j] = g.Content.Load<Texture2D>("NewFolder1\\" + Convert.ToString(j));
            }
            materials[0] = new Material(0.4f, false, new Texture2D[] { materialTex[8] }, 1, 0.7f, 0.98f, "Stone");
            materials[1] = new Material(0.3f, true, new Texture2D[] { materialTex[1], materialTex[7] }, 0.3f, 0.75f, 0.98f, "Planks");
            materials[2] = new Material(0.2f, true, new Texture2D[] { materialTex[4] }, 0.9f, 0.6f, 0.98f, "Soil");
            materials[3] = new Material(0.5f, false, new Texture2D[] { materialTex[2], materialTex[6] }, 0.7f, 0.8f, 0.99f, "Metal"); materials[3].shiny = true;
            materials[4] = new Material(1, true, new Texture2D[] { materialTex[3] }, 0.5f, 0.65f, 0.98f, "Rubber"); materials[4].shiny = true;
            materials[5] = new Material(0.25f, true, new Texture2D[] { materialTex[5] }, 0.1f, 0.6f, 0.7f, "Thing");
            materials[6] = new Material(0.5f, false, new Texture2D[] { materialTex[10] }, 0.3f, 0.998f, 0.9999f, "ice"); materials[6].shiny = true;
            materials[7] = new Material(0.1f, true, new Texture2D[] { materialTex[9] }, 0.3f, 0.6f, 0.98f, "Snow");
            materials[8] = new Material(0.3f, true, new Texture2D[] { materialTex[11], materialTex[12] }, 0.3f, 0.75f, 0.98f, "stripy"); materials[8].shiny = true;
            materials[9] = new Material(0.4f, false, new Texture2D[] { materialTex[0] }, 1, 0.7f, 0.98f, "Rock");
            materials[10] = new Material(0.3f, true, new Texture2D[] { materialTex[13] }, 0.3f, 0.75f, 0.98f, "Wood");

            // Entries are looked up by index. Level Things carry an animal index that picks their
            // face, and playerNoise is the index of the entry whose mouth equals the player face's
            // mouth.
            animals = new Animal[21];
            animals[0] = new Animal("Cow", 1, 1, 1, 1, 1, 0, 0, 236, 230, 194);
            animals[1] = new Animal("Sheep", 2, 2, 2, 2, 2, 0, 0, 219, 217, 207);
            animals[2] = new Animal("Dog", 3, 3, 3, 3, 3, 0, 0, 150, 133, 105);
            animals[3] = new Animal("Chicken", 4, 4, 0, 4, 0, 4, 0, 176, 135, 96);
            animals[4] = new Animal("Squirrel", 5, 5, 5, 5, 5, 0, 5, 114, 60, 41);

            animals[5] = new Animal("Badger", 6, 6, 6, 6, 6, 0, 0, 255, 255, 255);
            animals[6] = new Animal("Owl", 7, 7, 0, 7, 7, 0, 7, 255, 235, 255);
            animals[7] = new Animal("Fox", 8, 8, 8, 8, 8, 0, 0, 200, 91, 21);

            animals[8] = new Animal("Elephant", 9, 9, 9, 9, 9, 0, 9, 200, 200, 160);
            animals[9] = new Animal("Lion", 10, 10, 10, 10, 10, 0, 10, 200, 200, 160);
            animals[10] = new Animal("Panda", 11, 11, 11, 11, 11, 0, 0, 255, 255, 255);
            animals[11] = new Animal("Tiger", 12, 12, 12, 12, 12, 0, 0, 255, 170, 0);

            animals[12] = new Animal("Penguin", 13, 13, 0, 13, 0, 0, 0, 255, 255, 255);
            animals[13] = new Animal("Polar Bear", 14, 11, 14, 11, 11, 0, 0, 255, 255, 255);
            animals[14] = new Animal("Reindeer", 15, 15, 15, 15, 15, 15, 0, 170, 150, 120);
            animals[15] = new Animal("Walrus", 16, 16, 0, 16, 16, 0, 16, 140, 130, 100);

            animals[16] = new Animal("Monkey", 17, 17, 17, 17, 17, 0, 0, 255, 255, 255);
            animals[17] = new Animal("Parrot", 18, 18, 0, 18, 0, 0, 0, 255, 255, 255);
            animals[18] = new Animal("Snake", 19, 19, 0, 19, 19, 0, 19, 140, 180, 40);
            animals[19] = new Animal("Spider", 20, 20, 0, 20, 0, 0, 20, 140, 130, 100);


            animals[20] = new Animal("Pig", 10, 13, 2, 2, 4, 0, 0, 232, 176, 164);

            CreateFace(g);
        }

        /// <summary>
        /// Sets Farseer's global solver options and loads the saved face. It then builds the level
        /// table at its map positions, reads the saved progress and derives the page, credits,
        /// nuclear and face-part unlocks from it.
        /// </summary>
        private void LoadContent(Game1 g)
        {
            FarseerPhysics.Settings.ContinuousPhysics = true;
            FarseerPhysics.Settings.AllowSleep = true;
            FarseerPhysics.Settings.VelocityIterations = 4;
            FarseerPhysics.Settings.PositionIterations = 1;

            // A false result from LoadFace means no face was loaded. Setting makingFace then sends
            // the next Updates to the designer, but only while its tip has fewer than four
            // buttons.
            if (!faceMaker.LoadFace() && faceMaker.tip.buttons.Length < 4)
            {
                makingFace = true;
            }

            // Trial mode builds only the first ten levels, all on setting 0, so every later scan
            // of levels sees 10 entries.
            if (Microsoft.Xna.Framework.GamerServices.Guide.IsTrialMode)
            {
                levels = new LevelSelectLevel[10];
            }
            else
            {
                levels = new LevelSelectLevel[100];
            }
            #region levelSelect
            // Each entry gives its setting (the page) followed by the pixel position of its marker
            // on that page.
            levels[0] = new LevelSelectLevel(0, 171, 639);
            levels[1] = new LevelSelectLevel(0, 339, 573);
            levels[2] = new LevelSelectLevel(0, 236, 489);
            levels[3] = new LevelSelectLevel(0, 508, 576);
            levels[4] = new LevelSelectLevel(0, 310, 349);
            levels[5] = new LevelSelectLevel(0, 186, 306);
            levels[6] = new LevelSelectLevel(0, 396, 229);
            levels[7] = new LevelSelectLevel(0, 489, 426);
            levels[8] = new LevelSelectLevel(0, 733, 457);
            levels[9] = new LevelSelectLevel(0, 689, 135);
            if (!Microsoft.Xna.Framework.GamerServices.Guide.IsTrialMode)
            {
                levels[10] = new LevelSelectLevel(0, 590, 355);
                levels[11] = new LevelSelectLevel(0, 755, 255);
                levels[12] = new LevelSelectLevel(0, 672, 632);
                levels[13] = new LevelSelectLevel(0, 867, 367);
                levels[14] = new LevelSelectLevel(0, 884, 160);
                levels[15] = new LevelSelectLevel(0, 915, 584);
                levels[16] = new LevelSelectLevel(0, 1012, 435);
                levels[17] = new LevelSelectLevel(0, 1041, 262);
                levels[18] = new LevelSelectLevel(0, 1100, 110);
                levels[19] = new LevelSelectLevel(0, 1122, 626);

                levels[20] = new LevelSelectLevel(1, 132, 233);
                levels[21] = new LevelSelectLevel(1, 221, 106);
                levels[22] = new LevelSelectLevel(1, 385, 96);
                levels[23] = new LevelSelectLevel(1, 378, 257);
                levels[24] = new LevelSelectLevel(1, 257, 389);
                levels[25] = new LevelSelectLevel(1, 332, 534);
                levels[26] = new LevelSelectLevel(1, 518, 220);
                levels[27] = new LevelSelectLevel(1, 639, 155);
                levels[28] = new LevelSelectLevel(1, 626, 323);
                levels[29] = new LevelSelectLevel(1, 452, 426);
                levels[30] = new LevelSelectLevel(1, 551, 424);
                levels[31] = new LevelSelectLevel(1, 482, 638);
                levels[32] = new LevelSelectLevel(1, 619, 571);
                levels[33] = new LevelSelectLevel(1, 743, 272);
                levels[34] = new LevelSelectLevel(1, 828, 153);
                levels[35] = new LevelSelectLevel(1, 805, 394);
                levels[36] = new LevelSelectLevel(1, 859, 627);
                levels[37] = new LevelSelectLevel(1, 940, 310);
                levels[38] = new LevelSelectLevel(1, 1134, 267);
                levels[39] = new LevelSelectLevel(1, 1022, 437);

                levels[40] = new LevelSelectLevel(2, 158, 319);
                levels[41] = new LevelSelectLevel(2, 309, 300);
                levels[42] = new LevelSelectLevel(2, 248, 422);
                levels[43] = new LevelSelectLevel(2, 303, 166);
                levels[44] = new LevelSelectLevel(2, 380, 211);
                levels[45] = new LevelSelectLevel(2, 270, 574);
                levels[46] = new LevelSelectLevel(2, 434, 327);
                levels[47] = new LevelSelectLevel(2, 540, 385);
                levels[48] = new LevelSelectLevel(2, 558, 294);
                levels[49] = new LevelSelectLevel(2, 531, 126);
                levels[50] = new LevelSelectLevel(2, 674, 259);
                levels[51] = new LevelSelectLevel(2, 637, 414);
                levels[52] = new LevelSelectLevel(2, 774, 341);
                levels[53] = new LevelSelectLevel(2, 786, 92);
                levels[54] = new LevelSelectLevel(2, 887, 255);
                levels[55] = new LevelSelectLevel(2, 892, 462);
                levels[56] = new LevelSelectLevel(2, 959, 145);
                levels[57] = new LevelSelectLevel(2, 1061, 410);
                levels[58] = new LevelSelectLevel(2, 1065, 570);
                levels[59] = new LevelSelectLevel(2, 1127, 277);

                levels[60] = new LevelSelectLevel(3, 153, 295);
                levels[61] = new LevelSelectLevel(3, 297, 326);
                levels[62] = new LevelSelectLevel(3, 185, 470);
                levels[63] = new LevelSelectLevel(3, 236, 86);
                levels[64] = new LevelSelectLevel(3, 409, 230);
                levels[65] = new LevelSelectLevel(3, 358, 567);
                levels[66] = new LevelSelectLevel(3, 524, 412);
                levels[67] = new LevelSelectLevel(3, 571, 274);
                levels[68] = new LevelSelectLevel(3, 610, 121);
                levels[69] = new LevelSelectLevel(3, 697, 221);
                levels[70] = new LevelSelectLevel(3, 714, 426);
                levels[71] = new LevelSelectLevel(3, 739, 590);
                levels[72] = new LevelSelectLevel(3, 826, 300);
                levels[73] = new LevelSelectLevel(3, 879, 199);
                levels[74] = new LevelSelectLevel(3, 978, 279);
                levels[75] = new LevelSelectLevel(3, 914, 459);
                levels[76] = new LevelSelectLevel(3, 1022, 543);
                levels[77] = new LevelSelectLevel(3, 1113, 367);
                levels[78] = new LevelSelectLevel(3, 1142, 493);
                levels[79] = new LevelSelectLevel(3, 1084, 148);

                levels[80] = new LevelSelectLevel(4, 198, 299);
                levels[81] = new LevelSelectLevel(4, 321, 371);
                levels[82] = new LevelSelectLevel(4, 293, 491);
                levels[83] = new LevelSelectLevel(4, 387, 172);
                levels[84] = new LevelSelectLevel(4, 427, 285);
                levels[85] = new LevelSelectLevel(4, 497, 218);
                levels[86] = new LevelSelectLevel(4, 389, 571);
                levels[87] = new LevelSelectLevel(4, 541, 476);
                levels[88] = new LevelSelectLevel(4, 587, 332);
                levels[89] = new LevelSelectLevel(4, 643, 625);
                levels[90] = new LevelSelectLevel(4, 739, 323);
                levels[91] = new LevelSelectLevel(4, 776, 187);
                levels[92] = new LevelSelectLevel(4, 853, 86);
                levels[93] = new LevelSelectLevel(4, 907, 368);
                levels[94] = new LevelSelectLevel(4, 881, 489);
                levels[95] = new LevelSelectLevel(4, 821, 600);
                levels[96] = new LevelSelectLevel(4, 1032, 390);
                levels[97] = new LevelSelectLevel(4, 1065, 498);
                levels[98] = new LevelSelectLevel(4, 1128, 286);
                levels[99] = new LevelSelectLevel(4, 1106, 138);
            }
            #endregion
            // The returned value becomes settingsUnlocked, the highest page the map can reach.
            settingsUnlocked = LevelSelectLevel.CheckStatus(levels);

            // Both flags start true and the scan clears them. A level with state below 2 clears
            // both and stops the scan, and a level with state 2 clears only nuclear. nuclear
            // therefore survives only when every level has state 3.
            canGotoCredits = true;
            nuclear = true;
            foreach (LevelSelectLevel lev in levels)
            {
                if (lev.state < 2)
                {
                    canGotoCredits = false;
                    nuclear = false;
                    break;
                }
                else if (lev.state < 3)
                {
                    nuclear = false;
                }
            }
            // Integer division halves the star count. For example, 9 starred levels give
            // faceUnlocked = 4 + 9 / 2 = 8.
            int starred = 0;
            for (int i = 0; i < levels.Length; i++)
            {
            if (levels[i].state == 3)
            {
            starred++;
            }

            }
            faceUnlocked = 4+starred/2;
        }

        /// <summary>
        /// Returns a new array one element longer with o appended and leaves the input unchanged.
        /// Callers must store the result, as in explosions = AddObject(explosions, exp).
        /// </summary>
        public static T[] AddObject<T>(T[] A, T o)
        {
            T[] NewA = new T[A.Length + 1];
            for (int i = 0; i < A.Length; i++)
            {
                NewA[i] = A[i];
            }
            NewA[A.Length] = o;

            return NewA;
        }

        /// <summary>
        /// Appends o to the bucket whose types name equals o's runtime class name by replacing
        /// obj[j] with a longer copy. An object whose class name is not in types is not stored.
        /// </summary>
        public static void AddObject(GameObject o)
        {
            for (int j = 0; j < numTypes; j++)
            {
                if (o.GetType().Name == types[j])
                {
                    GameObject[] tempObjects = new GameObject[obj[j].Length + 1];
                    for (int k = 0; k < obj[j].Length; k++)
                    {
                        tempObjects[k] = obj[j][k];
                    }
                    tempObjects[obj[j].Length] = o;

                    obj[j] = tempObjects;
                    break;
                }
            }
        }

        /// <summary>
        /// Within the bucket named after oOld's class, replaces the first entry that Polygon.Same
        /// reports equal to oOld. Each entry is cast to Polygon for that test. It does nothing if
        /// the two objects' class names differ or if no entry matches.
        /// </summary>
        public static void ReplaceObject(GameObject oOld, GameObject oNew)
        {
            if (oOld.GetType().Name != oNew.GetType().Name)
            {
                return;
            }
            for (int j = 0; j < numTypes; j++)
            {
                if (oOld.GetType().Name == types[j])
                {
                    for (int k = 0; k < obj[j].Length; k++)
                    {
                        if (((Polygon)obj[j][k]).Same(oOld))
                        {
                            obj[j][k] = oNew;
                            return;
                        }
                    }
                    return;
                }
            }
        }

        /// <summary>
        /// Picks the bucket by o's class name and writes a longer copy, with o appended, back into
        /// A. A is therefore changed in place and also returned; Update assigns the result back to
        /// obj.
        /// </summary>
        public static T[][] AddObject<T>(T[][] A, T o)
        {

            for (int j = 0; j < numTypes; j++)
            {
                if (o.GetType().Name == types[j])
                {
                    T[] NewA = new T[A[j].Length + 1];
                    for (int i = 0; i < A[j].Length; i++)
                    {
                        NewA[i] = A[j][i];
                    }
                    NewA[A[j].Length] = o;
                    A[j] = NewA;

                    break;
                }
            }

            return A;
        }

        /// <summary>
        /// Rebuilds the bucket for o's class without the entries that Equals o. The new array is
        /// exactly one shorter, so o must appear exactly once. If o is absent, the copy writes one
        /// past the end and throws.
        /// </summary>
        public static T[][] RemoveObject<T>(T[][] A, T o)
        {
            for (int j = 0; j < numTypes; j++)
            {
                if (o.GetType().Name == types[j])
                {
                    T[] NewA = new T[A[j].Length - 1];
                    int i = 0;
                    for (int k = 0; k < A[j].Length; k++)
                    {
                        if (!A[j][k].Equals(o))
                        {
                            NewA[i] = A[j][k];
                            i++;
                        }
                    }
                    A[j] = NewA;

                    break;
                }
            }

            return A;
        }

        /// <summary>
        /// Copies every element except index i into an array one shorter. i must lie in 0 to Length
        /// - 1; for example, [a, b, c, d] with i = 1 gives [a, c, d]. An empty array throws on the
        /// negative size.
        /// </summary>
        public static T[] RemoveObject<T>(T[] A, int i)
        {
            T[] NewA = new T[A.Length - 1];
            for (int j = 0; j < i; j++)
            {
                NewA[j] = A[j];
            }
            for (int j = i; j < NewA.Length; j++)
            {
                NewA[j] = A[j + 1];
            }

            return NewA;
        }

        /// <summary>
        /// Replaces obj with a fresh set of empty buckets, one per entry of types.
        /// </summary>
        public static void RemoveAll()
        {
            obj = new GameObject[numTypes][];
            for (int j = 0; j < numTypes; j++)
            {
                obj[j] = new GameObject[0];
            }
        }

        /// <summary>
        /// Starts the sequence 1, then 2 (Load), then 99 in the following Updates.
        /// </summary>
        public void StartGame()
        {
            choosingLevel = true;
            iLoading = 1;
        }

        /// <summary>
        /// For the credits, reloads the credits level at once. Otherwise it clears the level and
        /// sets iLoading to 3, so the next Updates show the loading screen, run LoadLevel and wait
        /// at 99.
        /// </summary>
        public void RestartGame()
        {
            if (credits)
            {
                LoadCredits();
            }
            else
            {
                ReloadLevel();
                iLoading = 3;
            }
        }

        /// <summary>
        /// Runs the same clean-up as the parameterless ReloadLevel.
        /// </summary>
        public void ReloadLevel(bool designer)
        {
            pixels = 0;
            for (int j = 0; j < obj[0].Length; j++)
            {
                if (((Polygon)obj[0][j]).alphaTex != null)
                {
                    ((Polygon)obj[0][j]).alphaTex.Dispose();
                }
                if (((Polygon)obj[0][j]).burnTex != null)
                {
                    ((Polygon)obj[0][j]).burnTex.Dispose();
                }
                if (((Polygon)obj[0][j]).grassTex != null)
                {
                    ((Polygon)obj[0][j]).grassTex.Dispose();
                }
                if (((Polygon)obj[0][j]).finishedTex != null)
                {
                    ((Polygon)obj[0][j]).finishedTex.Dispose();
                }
                obj[0][j].drawn = false;
            }
            GC.Collect();

            hasBeenNuked = false;

            timer = 0;
            bombsUsed = 0;

            RemoveAll();
            firstFrame = true;
        }
        /// <summary>
        /// Frees the generated alpha, burn, grass and finished textures of every polygon, forces a
        /// collection, resets the timer, bomb count and nuke flag, and empties obj. The level
        /// itself is rebuilt later by LoadLevel.
        /// </summary>
        public void ReloadLevel()
        {
            pixels = 0;
            for (int j = 0; j < obj[0].Length; j++)
            {
                if (((Polygon)obj[0][j]).alphaTex != null)
                {
                    ((Polygon)obj[0][j]).alphaTex.Dispose();
                }
                if (((Polygon)obj[0][j]).burnTex != null)
                {
                    ((Polygon)obj[0][j]).burnTex.Dispose();
                }
                if (((Polygon)obj[0][j]).grassTex != null)
                {
                    ((Polygon)obj[0][j]).grassTex.Dispose();
                }
                if (((Polygon)obj[0][j]).finishedTex != null)
                {
                    ((Polygon)obj[0][j]).finishedTex.Dispose();
                }
                obj[0][j].drawn = false;
            }
            // The collection runs right after the textures are disposed and before the next level
            // allocates its own polygon textures.
            GC.Collect();

            hasBeenNuked = false;

            timer = 0;
            bombsUsed = 0;

            RemoveAll();
            // firstFrame makes the first game Update after the rebuild zero the timer and skip the
            // physics step.
            firstFrame = true;
        }
        /// <summary>
        /// Rebuilds play from the Level already held in level rather than constructing a new one.
        /// After the same clean-up as ReloadLevel, it puts level.things and level.polys back into
        /// obj, splits the polygons, resets Thing motion, re-marks the cakes and picks the tip
        /// flag. It sets iLoading to 5, which the next Update clears without the A prompt, and
        /// restarts physics and the current song.
        /// </summary>
        public void ReloadLevelOLD()
        {
            pixels = 0;
            for (int j = 0; j < obj[0].Length; j++)
            {
                if (((Polygon)obj[0][j]).alphaTex != null)
                {
                    ((Polygon)obj[0][j]).alphaTex.Dispose();
                }
                if (((Polygon)obj[0][j]).burnTex != null)
                {
                    ((Polygon)obj[0][j]).burnTex.Dispose();
                }
                if (((Polygon)obj[0][j]).grassTex != null)
                {
                    ((Polygon)obj[0][j]).grassTex.Dispose();
                }
                if (((Polygon)obj[0][j]).finishedTex != null)
                {
                    ((Polygon)obj[0][j]).finishedTex.Dispose();
                }
                obj[0][j].drawn = false;
            }
            GC.Collect();

            hasBeenNuked = false;

            timer = 0;
            bombsUsed = 0;

            RemoveAll();
            firstFrame = true;
            obj[2] = level.things;
            obj[0] = level.polys;

            SplitPolys();

            foreach (GameObject o in obj[2])
            {
                o.speed = Vector2.Zero;
                o.rotSp = 0;
            }
            ((Thing)obj[2][0]).vibrate = new Vibrate(Game1.pi);
            obj[2][0].canJump = true;
            ((Thing)obj[2][0]).blur = true;

            settings[level.setting].SetOffset(level.size);
            Random r = new Random();

            foreach (int i in level.winThings)
            {
                ((Thing)obj[2][i]).tex = cake[r.Next(0, 3)];
                ((Thing)obj[2][i]).isCake = true;
            }
            bigCake = -1;
            if (new int[] { 0, 1, 2,20, 13 }.Contains(levelIndex))
            {
                showtip = true;
            }
            else
            {
                showtip = false;
            }
            butAlph = 0;
            butAlphUp = true;

            iLoading = 5;

            InitialisePhysics();
            Game1.audio.currentSong.Play();

        }

        /// <summary>
        /// Builds and starts the credits level. It picks the player's sound, loads the setting 0
        /// in-game assets, takes the Level from a new Credits object and puts the player's face on
        /// Thing 0. It then sets up obj, cakes and physics as LoadLevel does and plays music track
        /// -1. It leaves iLoading unchanged.
        /// </summary>
        public void LoadCredits()
        {
            // The default 21 is one past the last index of the 21-entry animals table and is used
            // when no animal's mouth matches the face.
            playerNoise = 21;
            for (int i = 0; i < animals.Length; i++)
            {
                if (faceMaker.currentFace.mouth == animals[i].mouth)
                {
                    playerNoise = i;
                    break;
                }
            }
            firstFrame = true;
            // This disposes the level-select content, so the map textures are unloaded until
            // LoadLevSel runs reLoadLevSel again.
            LoadInGameAssets(0);

            hasBeenNuked = false;

            timer = 0;
            bombsUsed = 0;

            RemoveAll();

            credits = true;
            Credits c = new Credits(game1.GraphicsDevice);
            // Reset here. The credits update loop reads it to decide when to retire credit Things.
            numCredits = 0;
            level = c.level;
            level.things[0].face = faceMaker.currentFace;
            obj[2] = level.things;
            obj[0] = level.polys;

            SplitPolys();

            foreach (GameObject o in obj[2])
            {
                o.speed = Vector2.Zero;
                o.rotSp = 0;
            }
            ((Thing)obj[2][0]).vibrate = new Vibrate(Game1.pi);
            obj[2][0].canJump = true;
            ((Thing)obj[2][0]).blur = true;

            foreach (int i in level.winThings)
            {
                ((Thing)obj[2][i]).tex = cake[Game1.rnd.Next(0, 3)];
                ((Thing)obj[2][i]).isCake = true;
            }

            settings[level.setting].SetOffset(level.size);

            butAlph = 0;
            butAlphUp = true;

            bigCake = -1;

            levSize = level.size;
            arrow = new Arrow();
            won = 0;

            InitialisePhysics();
            Game1.audio.PlayMusic(-1);
        }

        /// <summary>
        /// Creates a new Farseer world with gravity (0, 9.8) and sets 48 display pixels per
        /// simulation unit. It marks Thing 0 as the player, asks every object in obj to create its
        /// body in the world, adds a closed boundary around the level and adjusts masses. It must
        /// run after obj is filled and the polygons are split.
        /// </summary>
        public void InitialisePhysics()
        {

            world = new World(new Vector2(0f, 9.8f));

            FarseerPhysics.ConvertUnits.SetDisplayUnitToSimUnitRatio(48f);

            ((Thing)obj[2][0]).isPlayer = true;

            int i;
            int j;
            for (i = 0; i < numTypes; i++)
            {
                for (j = 0; j < obj[i].Length; j++)
                {
                    obj[i][j].InitialiseBody(world);
                }
            }
            // The boundary, in simulation units, is a rectangle: the floor along the level's
            // bottom edge, walls at x = 0 and x = width, and a top edge four level heights above
            // the level's top. For example, a 2400-pixel-high level is 50 units, so the walls run
            // from y = 50 up to y = -200.
            Vertices vertices = new Vertices(4);
            vertices.Add(new Vector2(0, FarseerPhysics.ConvertUnits.ToSimUnits(level.size.Y)));
            vertices.Add(new Vector2(FarseerPhysics.ConvertUnits.ToSimUnits(level.size.X), FarseerPhysics.ConvertUnits.ToSimUnits(level.size.Y)));
            vertices.Add(new Vector2(FarseerPhysics.ConvertUnits.ToSimUnits(level.size.X), -FarseerPhysics.ConvertUnits.ToSimUnits(level.size.Y) * 4));
            vertices.Add(new Vector2(0, -FarseerPhysics.ConvertUnits.ToSimUnits(level.size.Y) * 4));

            edges = BodyFactory.CreateLoopShape(world, vertices);
            edges.Restitution = 0;

            // For example, a player of mass 2 becomes 8 with playerMass 4. Another Thing of mass 9
            // becomes 3 and one of 0.25 becomes 0.5, so heavy Things get lighter and light ones
            // heavier.
            obj[2][0].body.Mass *= playerMass;
            for (int k = 1; k < obj[2].Length; k++)
            {
                float n = obj[2][k].body.Mass;
                obj[2][k].body.Mass = (float)Math.Sqrt(obj[2][k].body.Mass);
            }
        }

        /// <summary>
        /// Builds the level at levelIndex, which must index levels. It picks the player's sound,
        /// loads the in-game assets for the level's setting, constructs the Level and gives faces
        /// to the non-cake Things. It then puts the player's face on Thing 0, fills obj, splits
        /// large polygons, turns the winThings into cakes, sets the tip flag and starts physics.
        /// </summary>
        public void LoadLevel()
        {
            playerNoise = 21;
            for (int i = 0; i < animals.Length; i++)
            {
                if (faceMaker.currentFace.mouth == animals[i].mouth)
                {
                    playerNoise = i;
                    break;
                }
            }
            firstFrame = true;
            LoadInGameAssets(levels[levelIndex].setting);

            hasBeenNuked = false;

            credits = false;

            timer = 0;
            bombsUsed = 0;

            RemoveAll();
            level = new Level(levelIndex, game1.GraphicsDevice, false);
            level.setting = levels[levelIndex].setting;
            Random r = new Random();
            // The loop starts at 1 because Thing 0 is the player and receives the current face
            // below. Cake Things are skipped because they get a cake texture instead. A Thing with
            // a negative animal index gets a random face styled by levSelScreen.
            for (int i = 1; i < level.things.Length; i++)
            {
                if (!level.winThings.Contains(i))
                {
                    if (level.things[i].animal >= 0)
                    {
                        level.things[i].face = new Character(animals[level.things[i].animal]);
                    }
                    else
                    {
                        level.things[i].face = faceMaker.CreateRandomFace(r, levSelScreen);
                    }
                }
            }
            level.things[0].face = faceMaker.currentFace;
            obj[2] = level.things;
            obj[0] = level.polys;

            // SplitPolys must run after obj[0] is filled and before InitialisePhysics, because
            // bodies are created from the split pieces.
            SplitPolys();

            foreach (GameObject o in obj[2])
            {
                o.speed = Vector2.Zero;
                o.rotSp = 0;
            }
            ((Thing)obj[2][0]).vibrate = new Vibrate(Game1.pi);
            obj[2][0].canJump = true;
            ((Thing)obj[2][0]).blur = true;

            // Each cake gets one of the three cake textures at random. The win check later finds
            // bigCake by comparing textures, so a cake drawn with cake[2] starts the pickup
            // animation with bigCake = 2.
            foreach (int i in level.winThings)
            {
                ((Thing)obj[2][i]).tex = cake[r.Next(0, 3)];
                ((Thing)obj[2][i]).isCake = true;
            }

            settings[level.setting].SetOffset(level.size);
            // Draw has tutorial graphics only for these level indices.
            if (new int[] { 0, 1, 2,20,13 }.Contains(levelIndex))
            {
                showtip = true;
            }
            else
            {
                showtip = false;
            }

            butAlph = 0;
            butAlphUp = true;

            bigCake = -1;

            levSize = level.size;
            arrow = new Arrow();

            InitialisePhysics();
        }

        /// <summary>
        /// Stores the game reference in ggg and creates the face designer for the current page
        /// value. preLoad calls it last.
        /// </summary>
        public void CreateFace(Game1 g)
        {
            ggg = g;
            faceMaker = new FaceDesigner(g, levSelScreen);
        }

        /// <summary>
        /// Returns to level select. It optionally frees the polygon textures, clears won and the
        /// unlock flags, resets both scroll vectors and reloads the page textures through
        /// reLoadLevSel. The win path passes false because Draw already freed those textures when
        /// won reached winFade.
        /// </summary>
        public void LoadLevSel(bool dispose)
        {
            if (dispose)
            {
                pixels = 0;
                for (int j = 0; j < obj[0].Length; j++)
                {
                    if (((Polygon)obj[0][j]).alphaTex != null)
                    {
                        ((Polygon)obj[0][j]).alphaTex.Dispose();
                    }
                    if (((Polygon)obj[0][j]).burnTex != null)
                    {
                        ((Polygon)obj[0][j]).burnTex.Dispose();
                    }
                    if (((Polygon)obj[0][j]).grassTex != null)
                    {
                        ((Polygon)obj[0][j]).grassTex.Dispose();
                    }
                    if (((Polygon)obj[0][j]).finishedTex != null)
                    {
                        ((Polygon)obj[0][j]).finishedTex.Dispose();
                    }
                    obj[0][j].drawn = false;
                }
            }
            unlockedManual = 0;
            unlockedFaceParts = 0;
            unlockedNuclear = 0;

            won = 0;

            choosingLevel = true;
            scroll = Vector2.Zero;
            scroll2 = Vector2.Zero;
            reLoadLevSel();

            choosingLevel = true;
        }

        /// <summary>
        /// Runs at the iLoading 2 step. It calls LoadContent, builds the rolling marker Thing with
        /// the player's face and the two page arrows, shows the highest unlocked page and plays its
        /// music. It then places the marker on the first level with state 1 on that page, or leaves
        /// it at the screen centre if that page has none.
        /// </summary>
        private void Load()
        {

            LoadContent(game1);

            levSelThing = new Thing(50, new Vector2(Game1.scrW / 2, Game1.scrH / 2), game1.GraphicsDevice);
            levSelThing.face = faceMaker.currentFace;
            levSelThing.blur = true;

            levSelArrowL = new Arrow(0.5f, 0.4f);
            levSelArrowR = new Arrow(0.5f, 0.4f);

            levSelScreen = settingsUnlocked;
            Game1.audio.PlayMusic(levSelScreen);
            for (int i = 0; i < levels.Length; i++)
            {
                if (levels[i].setting == levSelScreen && levels[i].state == 1)
                {
                    levSelThing.pos = levels[i].pos;
                    break;
                }
            }
            levSelThing.moving = false;
            levSelThing.depth = 5;

            if (designing)
            {
                LoadLevel();
            }
            iLoading = -1;
        }

        /// <summary>
        /// Replaces obj[0] with pieces no wider or taller than 512 pixels. Each pass splits at most
        /// one over-wide piece with SplitVertically and one over-tall piece with SplitHorizontally,
        /// and passes repeat until one makes no split. A split that does not return exactly two
        /// pieces leaves the piece whole. The pieces are then copied, their textures prepared and
        /// Soil pieces given grass.
        /// </summary>
        public void SplitPolys()
        {
            // Both limits are 512, so destructible and solid materials are split at the same size.
            float gsize = 512;
            float size = 512;
            float s = gsize;

            Polygon[] tempPolys = new Polygon[0];
            for (int i = 0; i < obj[0].Length; i++)
            {
                if (obj[0][i].material.destructable)
                {
                    s = size;
                }
                else
                {
                    s = gsize;
                }
                Polygon[] p = { (Polygon)obj[0][i] };

                bool splitted = true;
                while (splitted)
                {
                    splitted = false;

                    for (int j = 0; j < p.Length; j++)
                    {
                        if (p[j].right - p[j].left > s)
                        {
                            Polygon[] temp = p[j].SplitVertically();
                            if (temp.Length == 2)
                            {
                                splitted = true;
                                // The new array holds the two halves at j and j + 1, with the
                                // later pieces shifted right by one. The break restarts the scan
                                // because p has changed.
                                Polygon[] newp = new Polygon[p.Length + 1];
                                for (int k = 0; k < j; k++)
                                {
                                    newp[k] = p[k];
                                }
                                newp[j] = temp[0];
                                newp[j + 1] = temp[1];
                                for (int k = j + 2; k < newp.Length; k++)
                                {
                                    newp[k] = p[k - 1];
                                }
                                p = newp; break;
                            }
                        }
                    }

                    for (int j = 0; j < p.Length; j++)
                    {
                        if (p[j].bottom - p[j].top > s)
                        {
                            Polygon[] temp = p[j].SplitHorizontally();
                            if (temp.Length == 2)
                            {
                                splitted = true;
                                Polygon[] newp = new Polygon[p.Length + 1];
                                for (int k = 0; k < j; k++)
                                {
                                    newp[k] = p[k];
                                }
                                newp[j] = temp[0];
                                newp[j + 1] = temp[1];
                                for (int k = j + 2; k < newp.Length; k++)
                                {
                                    newp[k] = p[k - 1];
                                }
                                p = newp; break;
                            }
                        }
                    }
                }
                foreach (Polygon pol in p)
                {
                    tempPolys = AddObject(tempPolys, pol.Copy());
                }
            }
            int withGrass = 0;
            int withoutGrass = 0;
            // Grass is added only after every source polygon has been split, and AddGrass receives
            // that whole list of pieces.
            foreach (Polygon pol in tempPolys)
            {
                pol.PrepareTex();
                if (pol.material.name == "Soil")
                {
                    pol.AddGrass(grass, tempPolys);
                    if (pol.hasGrass)
                    {
                        withGrass++;
                    }
                    else
                    {
                        withoutGrass++;
                    }
                }
            }
            obj[0] = tempPolys;
        }

        /// <summary>
        /// Advances one frame. It first services the iLoading steps, then runs the face designer,
        /// the level-select map or the level, in that order of priority. In a level it checks the
        /// cakes, finishes pending blast work, steps physics, syncs and updates objects, and runs
        /// the win sequence. It then applies stick, jump and bomb input and moves the view.
        /// timeMultilple scales per-frame amounts, and ms is the elapsed milliseconds used for the
        /// physics step.
        /// </summary>
        public void Update(Input input, float timeMultilple, float ms)
        {
            if (playerNoiseTime < 100)
            {
                playerNoiseTime+=1;
            }
            // Step 5 was set by ReloadLevelOLD. It ends the loading state on the next Update
            // without waiting for A.
            if (iLoading == 5)
            {
                iLoading = -1;
                return;
            }
            // Steps 1 and 3 only advance, so Draw gets one frame to show the loading screen before
            // the blocking Load or LoadLevel runs in the next Update.
            if (iLoading == 1 || iLoading == 3)
            {
                iLoading++;
                return;
            }
            if (iLoading == 2)
            {
                Load();
                iLoading = 99;
                return;
            }
            if (iLoading == 4)
            {
                choosingLevel = false;
                LoadLevel();
                iLoading = 99;
                return;
            }
            // At 99, only an A press, Game1.straightIn or choosingLevel ends the wait. canJump is
            // set to 16 so that the same held A cannot start a jump.
            if (iLoading == 99)
            {
                if (input.A.pressed == 1 || Game1.straightIn || choosingLevel)
                {
                    canJump = 16;
                    butAlph = 0;
                    butAlphUp = true;

                    iLoading = -1;
                    return;
                }
            }
            else if (makingFace)
            {
                // faceUnlocked limits how many part choices the designer offers.
                faceMaker.Update(input,faceUnlocked);
                if (input.A.pressed == 1)
                {
                    Game1.audio.menuSelect.Play(Game1.audio.soundVolume, 0, 0);
                    makingFace = false;
                    // After the first face is confirmed in the full game, a Cancel button is
                    // added, so later visits can back out with B.
                    if (faceMaker.firstFace)
                    {
                        faceMaker.firstFace = false;
                        if (!Microsoft.Xna.Framework.GamerServices.Guide.IsTrialMode && faceMaker.tip.buttons.Length < 4)
                        {
                            faceMaker.tip.AddButton("B", "Cancel");
                        }
                    }
                    faceMaker.select = 0;
                    // Confirming saves the face, rebuilds it and puts it on the marker, which is
                    // then moved to the first level with state 1 on the current page.
                    faceMaker.currentFace.ToFile();
                    faceMaker.MakeFace();
                    levSelThing.face = faceMaker.currentFace;

                    for (int i = 0; i < levels.Length; i++)
                    {
                        if (levels[i].setting == levSelScreen && levels[i].state == 1)
                        {
                            levSelThing.pos = levels[i].pos;
                            break;
                        }
                    }
                }
                // B leaves the designer unless this is the first face. faceMaker.reset runs only
                // when Game1.device is non-null and connected. Clearing B's pressed value stops
                // the same press from being read again.
                if (input.B.pressed == 1 && !faceMaker.firstFace)
                {
                    Game1.audio.menuBack.Play(Game1.audio.soundVolume, 0, 0);
                    makingFace = false;
                    if (Game1.device != null && Game1.device.IsConnected)
                    {
                        faceMaker.reset();
                    }
                    for (int i = 0; i < levels.Length; i++)
                    {
                        if (levels[i].setting == levSelScreen && levels[i].state == 1)
                        {
                            levSelThing.pos = levels[i].pos;
                            break;
                        }
                    }
                    input.B.pressed = 0;
                }
            }
            else if (choosingLevel)
            {
                LevelChanged = false;
                // Y opens the face designer in the full game and hides the new-unlocks prompt.
                if (input.Y.pressed == 1 && !Microsoft.Xna.Framework.GamerServices.Guide.IsTrialMode)
                {
                    makingFace = true;
                    newUnlocks = false;
                }
                // Below 0.3 the marker speed snaps to zero; otherwise it decays by 0.94 per frame.
                // The left stick adds twice its value unless a page is sliding, and the result is
                // capped at 15 pixels per frame. For example, 10 pixels per frame with the stick
                // released becomes 9.4.
                if (levSelSpeed.Length() < 0.3)
                {
                    levSelSpeed = Vector2.Zero;
                }
                else
                {
                    levSelSpeed *= 0.94f;
                }
                if (movingLevSel == 0)
                {
                    levSelSpeed += input.lStick * 2;
                }

                if (levSelSpeed.Length() > 15)
                {
                    levSelSpeed.Normalize();
                    levSelSpeed *= 15;
                }

                // The vertical speed is flipped only while the marker is past half its size from
                // the top or bottom edge and still heading out, so it bounces once instead of
                // sticking.
                if (levSelThing.pos.Y < levSelThing.size / 2 && levSelSpeed.Y < 0)
                    levSelSpeed.Y *= -1;
                if (levSelThing.pos.Y > Game1.scrH - levSelThing.size / 2 && levSelSpeed.Y > 0)
                    levSelSpeed.Y *= -1;

                // Within 10% of a screen edge and moving outward, the marker starts a page slide
                // if a page exists in that direction. Past the last unlocked page with every level
                // done, it starts the credits. Otherwise it bounces once it is within half its
                // size of the edge.
                if (movingLevSel == 0)
                {
                    if (levSelThing.pos.X <= Game1.scrW * 0.1 && levSelSpeed.X < 0)
                    {
                        if (levSelScreen > 0)
                        {
                            movingLevSel = 1;
                        }
                        else
                        {
                            if (levSelThing.pos.X < levSelThing.size / 2)
                                levSelSpeed.X *= -1;
                        }
                    }
                    if (levSelThing.pos.X >= Game1.scrW * 0.9 && levSelSpeed.X > 0)
                    {
                        if (levSelScreen < settingsUnlocked)
                        {
                            movingLevSel = -1;
                        }
                        else if (canGotoCredits)
                        {
                            levSelSpeed.X *= -1;
                            LoadCredits();
                            choosingLevel = false;
                        }
                        else
                        {
                            if (levSelThing.pos.X > Game1.scrW - levSelThing.size / 2)
                                levSelSpeed.X *= -1;
                        }
                    }
                }
                else if (movingLevSel < 0)
                {
                    // Sliding to the next page lowers the offset by 40 per frame and carries the
                    // marker left by 40 until it nears the left edge, where it rolls instead. The
                    // slide ends once the offset passes 40 minus the screen width; with a
                    // 1280-pixel screen, starting from -1 takes 31 frames.
                    movingLevSel -= 40;
                    if (levSelThing.pos.X > levSelThing.size / 2 + 40)
                    {
                        levSelThing.pos.X -= 40;
                    }
                    else
                    {
                        // A rolling ball turns by distance divided by its radius, i.e. 2d/size.
                        // For example, 40 pixels on a 50-pixel marker is 1.6 radians.
                        levSelRotSp = (float)(-40 / (levSelThing.size * Math.PI) * 2 * Math.PI);
                        levSelSpeed.X += 1;
                    }
                    if (movingLevSel + Game1.scrW < 40)
                    {
                        movingLevSel = 0;
                        levSelScreen++;
                        Game1.audio.PlayMusic(levSelScreen);
                    }
                }
                else 
                {
                    // This mirrors the slide above for the previous page: the offset rises by 40
                    // per frame and levSelScreen drops by one when it ends.
                    movingLevSel += 40;
                    if (levSelThing.pos.X < Game1.scrW - levSelThing.size / 2 - 40)
                    {
                        levSelThing.pos.X += 40;
                    }
                    else
                    {
                        levSelRotSp = (float)(40 / (levSelThing.size * Math.PI) * 2 * Math.PI);
                        levSelSpeed.X -= 1;
                    }
                    if (movingLevSel - Game1.scrW > -40)
                    {
                        movingLevSel = 0;
                        levSelScreen--;
                        Game1.audio.PlayMusic(levSelScreen);
                    }
                }

                // The same rolling rule is applied to this frame's horizontal movement, plus any
                // extra rotation from a slide. levSelRotSp is then cleared so it lasts only one
                // frame.
                float cSp = (float)(levSelSpeed.X / (levSelThing.size * Math.PI) * 2 * Math.PI) + levSelRotSp;
                levSelRotSp = 0;
                levSelThing.pos += levSelSpeed;
                levSelThing.rot += cSp;
                levSelThing.Update(obj, timeMultilple);

                // && binds before ||, so Game1.straightIn alone enters this branch.
                if (input.A.pressed == 1 && levelIndex >= 0 || Game1.straightIn)
                {
                    levSelSpeed = Vector2.Zero;
                    levSelThing.pos = levels[levelIndex].pos;
                    choosingLevel = false;

                    // n is the level's number within its page: one plus the earlier levels on the
                    // same page. For example, levelIndex 23 on page 1 counts levels 20, 21 and 22,
                    // so n is 4 and a level without a name shows "Level:  2 - 4".
                    int n = 1;
                    for (int k = 0; k < levelIndex; k++)
                    {
                        if (levels[k].setting == levSelScreen)
                        {
                            n++;
                        }
                    }

                    if (levInfo.name == null || levInfo.name == "")
                    {
                        msg_level = new MessageBox("Level:  " + (levSelScreen + 1).ToString() + " - " + n.ToString(), new Vector2(Game1.scrW / 2, 100), true);
                    }
                    else
                    {
                        msg_level = new MessageBox(levInfo.name, new Vector2(Game1.scrW / 2, 100), true);
                    }

                    // Step 3 shows the loading screen for a frame, and LoadLevel then runs at step
                    // 4.
                    iLoading = 3;
                }
                // Finds the nearest unlocked level (state above 0) on the current page. min starts
                // at (1000, 1000), about 1414 long, so any level nearer than that replaces it, and
                // minI stays -1 if there is none.
                Vector2 min = new Vector2(1000, 1000);
                int minI = -1;
                for (int k = 0; k < levels.Length; k++)
                {
                    if (levels[k].setting == levSelScreen && levels[k].state > 0)
                    {
                        Vector2 v = levels[k].pos - levSelThing.pos;
                        if (v.Length() < min.Length())
                        {
                            min = v;
                            minI = k;
                        }
                    }
                }
                // Within 100 pixels, the nearest level becomes levelIndex, and its name tip and
                // info are rebuilt only when the selection changes. The select sound is skipped
                // during a page slide.
                if (min.Length() < 100)
                {
                    if (minI != levelIndex)
                    {
                        if (movingLevSel == 0)
                        {
                            Game1.audio.menuSelect.Play(Game1.audio.soundVolume, 0, 0);
                        }
                        levName = new Tip(new Vector2(levels[minI].pos.X, levels[minI].pos.Y - 50));
                        levInfo = Level.GetInfo(minI);
                        levName.grower = true;
                        levName.AddButton("A", levInfo.name);
                        levelIndex = minI;
                    }
                }
                else
                {
                    levelIndex = -1;
                }
                // Snapping needs the stick released, no slide and a level within 250 pixels. o
                // adds the unit direction to the level and the unit velocity, so its length is 2
                // when moving straight toward the level, 1 when stopped and 0 when moving straight
                // away; above 0.75 the marker is pulled in. Within 10 pixels it jumps onto the
                // level; otherwise it steps 20 pixels toward it, and the speed is then zeroed.
                if (min.Length() < 250 && input.lStick.Length()<0.5f && movingLevSel == 0)
                {
                    Vector2 o = new Vector2(min.X, min.Y);
                    o.Normalize();
                    Vector2 m = new Vector2(levSelSpeed.X,levSelSpeed.Y);
                    if (m.LengthSquared() > 0)
                    {
                        m.Normalize();
                    }

                    o += m;
                    if (o.Length() > 0.75)
                    {
                        if (min.Length() < 10)
                        {
                            levSelThing.pos += min;

                            float ch = (float)(min.X / (levSelThing.size * Math.PI) * 4 * Math.PI);
                            levSelThing.rot += ch;
                            levSelThing.pos += levSelSpeed;
                        }
                        else
                        {
                            min.Normalize();
                            levSelThing.pos += min * 20;
                            float ch = (float)(min.X * 20 / (levSelThing.size * Math.PI) * 2 * Math.PI);
                            levSelThing.rot += ch;
                        }
                        levSelSpeed = Vector2.Zero;
                    }
                }
            }
            else
            {
                //make objects move

                if (won == 0)
                    timer += timeMultilple * 1000f/60f;

                arrow.Update(obj[2], level.winThings, scroll2);

                // won is set to 1 when the level has cakes and reset to 0 by any uncollected cake
                // that is out of reach or blocked by a polygon. A reached cake is collected at
                // once, so the level is won on the frame its last uncollected cake is reached.
                if (won == 0)
                {
                    if (level.winThings.Length > 0)
                    {
                        won = 1;
                    }
                    foreach (int i in level.winThings)
                    {
                        if (!((Thing)obj[2][i]).ignore)
                        {
                            Vector2 diff = obj[2][i].pos - obj[2][0].pos;
                            // Reach is the sum of both radii plus the player's speed. For example,
                            // sizes 40 and 60 at speed 5 give 20 + 30 + 5 = 55 pixels between
                            // centres.
                            if (diff.Length() <= obj[2][i].size / 2 + obj[2][0].size / 2 + obj[2][0].speed.Length())
                            {
                                bool c = true;
                                // The cake must also be visible: no polygon may cross the straight
                                // line between the two centres.
                                Line l = new StraightLine(obj[2][0].pos, obj[2][i].pos);
                                foreach (GameObject o in obj[0])
                                {
                                    Polygon p = (Polygon)o;
                                    if (p.intersects(l))
                                    {

                                        c = false;
                                        won = 0;
                                        break;
                                    }
                                }
                                if (c)
                                {
                                    for (int j = 0; j < cake.Length; j++)
                                    {
                                        if (obj[2][i].tex.Equals(cake[j]))
                                        {
                                            bigCake = j;
                                        }
                                    }
                                    bigCakesize = obj[2][i].size;
                                    bigCakePos = obj[2][i].pos;
                                    // A collected cake is ignored from then on, its body freed and
                                    // it is moved off the level's top-left corner, so later win
                                    // tests skip it.
                                    obj[2][i].ignore = true;
                                    obj[2][i].body.Dispose();
                                    obj[2][i].pos = new Vector2(-((Thing)obj[2][i]).size, -((Thing)obj[2][i]).size);
                                }
                            }
                            else
                            {
                                won = 0;
                            }
                        }
                    }
                }
                okayToExplode = false;

                // While blast work is pending, each Thing's saved velocity keeps changing: upward
                // components gain gravity for the elapsed seconds, and the whole vector decays by
                // 0.95 per frame unit. For example, three frames at multiplier 1 leave 0.95³ ≈
                // 0.857 of it.
                if (BEENASPLOSION)
                {
                    for (int i = 0; i < obj[2].Length; i++)
                    {
                        if (((Thing)obj[2][i]).MAINTAINSPEEDYOUCUNT.Y < 0)
                        {
                            ((Thing)obj[2][i]).MAINTAINSPEEDYOUCUNT += world.Gravity * ms * 0.001f;
                        }
                        ((Thing)obj[2][i]).MAINTAINSPEEDYOUCUNT *= (float)Math.Pow(0.95, timeMultilple);
                    }
                }

                // The value runs from minus the changed polygon count, through positive, down to
                // zero. For example, 3 changed polygons give -3, 3, 2, 1, 0, so Explode2 runs on
                // three frames and the saved velocities are written back on the frame zero is
                // seen.
                if (polysToFinish > 0)
                {
                    obj[0] = Bomb.Explode2((Polygon[])obj[0]);
                    polysToFinish--;
                }
                else if (polysToFinish < 0)
                {
                    polysToFinish *= -1;
                }
                else
                {
                    // The saved velocities overwrite whatever the bodies gained from physics while
                    // the blast work was pending.
                    if (BEENASPLOSION)
                    {
                        for (int i = 0; i < obj[2].Length; i++)
                        {
                            obj[2][i].body.LinearVelocity = ((Thing)obj[2][i]).MAINTAINSPEEDYOUCUNT;
                            ((Thing)obj[2][i]).MAINTAINSPEEDYOUCUNT = Vector2.Zero;
                            BEENASPLOSION = false;
                        }
                    }
                    okayToExplode = true;
                }


                // Every object's hasCollided flag is cleared before this frame's physics step.
                for (int j = 0; j < obj.Length; j++)
                {
                    for (int k = 0; k < obj[j].Length; k++)
                    {
                        obj[j][k].hasCollided = false;
                    }
                }
                // Each bomb whose Originator is 0 or more ignores collisions with the Thing at
                // that index of obj[2], so it does not hit the Thing that threw it.
                for (int l = 0; l < obj[1].Length; l++)
                {
                    if (((Bomb)obj[1][l]).Originator >= 0)
                    {
                        obj[1][l].body.IgnoreCollisionWith(obj[2][((Bomb)obj[1][l]).Originator].body);
                    }
                }

                // The first frame after a load zeroes the timer and skips the step. Later frames
                // step the world by twice the elapsed seconds, so 16.7 ms gives a 0.033-second
                // step. Stepping stops once the win screen has fully faded in.
                if (firstFrame)
                {
                    timer = 0;
                    firstFrame = false;
                }
                else
                {
                    if (won < winFade)
                    {
                        world.Step(ms * 0.002f);
                    }
                }

                Vector2 u = Vector2.Zero;
                bool BounceOK = false;

                // In the credits, credit Things from index 2 onward are managed. Index 0 is the
                // player and index 1 is never touched.
                if (credits)
                {
                    int s = 0;
                    int t = 0;
                    for (int k = 2; k < obj[2].Length; k++)
                    {
                        if (!obj[2][k].ignore)
                        {
                            if (((Thing)obj[2][k]).sloooow)
                            {
                                s++;
                            }
                            else
                            {
                                obj[2][k].pos *= 1;
                                t++;
                            }
                        }
                    }
                    // While more than 40 credit Things are active, moving ones are retired until
                    // the count is back to 40. Those off screen are dropped and their bodies
                    // freed. Those almost stopped (squared speed below 1) stop using gravity and
                    // drift down at a constant 40 pixels per second, about 0.83 units at 48 pixels
                    // per unit.
                    if (numCredits > 40)
                    {
                        for (int k = 2; k < obj[2].Length; k++)
                        {
                            if (!((Thing)obj[2][k]).sloooow && !obj[2][k].ignore)
                            {
                                if(obj[2][k].onScreen <=0)
                                {
                                    obj[2][k].ignore = true;
                                    obj[2][k].body.Dispose();
                                    numCredits--;
                                }
                                else if (obj[2][k].body.LinearVelocity.LengthSquared() < 1)
                                {
                                    ((Thing)obj[2][k]).sloooow = true;
                                    obj[2][k].body.IgnoreGravity = true;
                                    obj[2][k].body.Awake = true;
                                    obj[2][k].body.LinearVelocity = new Vector2(0, FarseerPhysics.ConvertUnits.ToSimUnits(40));
                                    numCredits--;
                                }
                            }
                            if (numCredits <= 40)
                            {
                                break;
                            }
                        }
                    }
                }
                #region objectMovement
                // Each pass runs the buckets in order polygons, bombs, things, so bombs flagged
                // while the Things are handled are removed on the next frame.
                for (int j = 0; j < obj.Length; j++)
                {
                    for (int k = 0; k < obj[j].Length; k++)
                    {
                        GameObject o = obj[j][k];
                        // Contact analysis runs only for the player, and only while jumpSpeed
                        // equals maxJumpSpeed, that is, while no jump impulse has been applied
                        // since A was last released.
                        if (j == 2 && k == 0)
                        {
                            if (o.body.ContactList != null && o.jumpSpeed == o.maxJumpSpeed)
                            {
                                FarseerPhysics.Dynamics.Contacts.ContactEdge ce = o.body.ContactList;
                                bouncing = false;
                                for (; ce != null; ce = ce.Next)
                                {

                                    FarseerPhysics.Dynamics.Contacts.Contact c = ce.Contact;
                                    // bouncing is set if either body in any current contact has
                                    // restitution of 0.89 or more.
                                    if (c.FixtureA.Body.Restitution >= 0.89 || c.FixtureB.Body.Restitution >= 0.89)
                                    {
                                        bouncing = true;
                                    }
                                    FarseerPhysics.Common.FixedArray2<Vector2> p;
                                    Vector2 n;
                                    c.GetWorldManifold(out n, out p);

                                    // For a circle against a circle, the manifold normal is
                                    // flipped and its vertical part doubled before normalising,
                                    // which tilts it toward vertical. For example, (0.6, -0.8)
                                    // becomes (-0.6, 1.6) and then about (-0.35, 0.94).
                                    if (c.FixtureA.Shape.ShapeType == ShapeType.Circle && c.FixtureB.Shape.ShapeType == ShapeType.Circle)
                                    {
                                        n = -n;
                                        n.Y *=2;
                                        n.Normalize();
                                    }
                                    
                                    // Only touching contacts whose normal points up count as
                                    // ground; y grows downward, so that means Y at most 0.
                                    if (n.Y <= 0 && c.IsTouching)
                                    {
                                        if (c.FixtureA.Shape.ShapeType == ShapeType.Circle && c.FixtureB.Shape.ShapeType == ShapeType.Circle)
                                        {
                                            // A circle contact is added into u only when no
                                            // surface contact has set BounceOK this frame and its
                                            // normal is strictly upward. It also needs jumpTime
                                            // above 25, or a normal that points at least as far up
                                            // as the stored surfaceAngle.
                                            if ((jumpTime > 25 || n.Y <= o.surfaceAngle.Y) && !BounceOK)
                                            {
                                                if (n.Y < 0)
                                                {
                                                    u += n;
                                                    jumpTime = 0;
                                                }
                                            }
                                        }
                                        else if (c.FixtureA.Restitution * c.FixtureB.Restitution > 0.0f || n.Y == -1)
                                        {
                                            // Other contacts count when their restitutions
                                            // multiply to more than zero or their normal is
                                            // straight up. The most upward normal replaces u, and
                                            // normals of equal height are summed into it.
                                            if (jumpTime > 25 || n.Y <= o.surfaceAngle.Y)
                                            {
                                                jumpTime = 0;
                                                BounceOK = true;
                                                if (n.Y < u.Y)
                                                {
                                                    jumpTime = 0;
                                                    u = n;
                                                }
                                                else if (n.Y == u.Y)
                                                {
                                                    jumpTime = 0;
                                                    u += n;
                                                }
                                            }
                                        }
                                    }
                                }
                                // surfaceAngle keeps the normalised result. Without a usable
                                // contact, jumpTime keeps counting up.
                                if (u != Vector2.Zero)
                                {
                                    o.surfaceAngle = u;
                                    o.surfaceAngle.Normalize();
                                }
                                else
                                    jumpTime++;
                            }
                            else
                            {
                                // While a jump is decaying, contacts are not read, jumpTime climbs
                                // by one per frame, and bouncing clears once it passes 10.
                                jumpTime++;
                                if (jumpTime > 10)
                                {
                                    bouncing = false;
                                }
                            }
                        }

                        iLoading = -1;
                        // Bombs and Things copy their position and angle from their bodies.
                        // Polygons in bucket 0 are not synced here.
                        if (j > 0)
                        {
                            o.pos = FarseerPhysics.ConvertUnits.ToDisplayUnits(o.body.Position);
                            o.rot = o.body.Rotation;
                        }

                        // Object updates stop once the win screen has fully faded in.
                        if (won < winFade)
                        {
                            o.Update(obj, timeMultilple);
                        }

                        // When a Thing's firing counter passes 2, it throws a bomb along its
                        // facing (−sin r, cos r), so rotation 0 faces down. For radius 25, the
                        // offset length is sqrt(25) × 14 = 70, the bomb speed is sqrt(70) × 8 ≈ 67
                        // and the thrower's recoil impulse is offset / 16 ≈ 4.4. firing is then
                        // set to -2.
                        if (o.GetType().Name == "Thing" && ((Thing)o).firing > 2)
                        {
                            Vector2 dir = new Vector2(0, 0);
                            dir.X = -(float)Math.Sin(o.rot);
                            dir.Y = (float)Math.Cos(o.rot);
                            dir.Normalize();
                            Vector2 pos = dir * ((Thing)o).radius;
                            Vector2 pos2 = dir * (((Thing)o).radius - 15);
                            float dist = pos.Length();
                            pos.Normalize();
                            Vector2 speed = pos;
                            pos *= (float)Math.Sqrt(dist) * 14;
                            speed *= (float)Math.Sqrt(pos.Length()) * 8;
                            Bomb b = new Bomb(o.pos + pos2, speed, k, o.mass * 0.3f, obj[2][0].size);
                            b.InitialiseBody(world);
                            o.body.ApplyLinearImpulse(-(pos / 16));

                            ((Thing)o).face.mouthType = 10;

                            // Pan maps screen x to the range -1 to 1: the left edge gives -1, the
                            // centre 0 and the right edge 1.
                            float pan = ((o.pos.X - scroll.X) / Game1.scrW - 0.5f) * 2;
                            Game1.audio.PlayAnimalSound(((Thing)o).animal, pan);
                            b.tex = bomb;
                            obj = AddObject(obj, b);

                            ((Thing)o).firing = -2;
                        }

                        // Only a non-quiet removed Bomb goes off. Quiet ones are flagged by the
                        // off-level check and the LT limit, and are just removed.
                        if (o.remove)
                        {
                            if (o.GetType().Name == "Bomb")
                            {
                                if (!((Bomb)o).quiet)
                                {
                                    if (((Bomb)o).nuclear)
                                        hasBeenNuked = true;
                                    // Rumble strength is twice the player's size over the
                                    // distance, clamped to 0.1 to 1; size 60 at 600 pixels gives
                                    // 0.2. Before scaling, a bomb straight left of the player
                                    // gives vibR 1 and vibL 0, one straight right gives the
                                    // reverse, and one directly above or below gives 0.5 each.
                                    Vector2 dif = o.pos - obj[2][0].pos;
                                    float vib = (float)(1 / dif.Length() * (obj[2][0].size * 2));
                                    if (vib > 1)
                                        vib = 1;
                                    if (vib < 0.1)
                                        vib = 0.1f;
                                    float vibR = 0;
                                    float vibL = 0;
                                    if (dif.X <= 0)
                                    {
                                        vibR = (float)(-dif.X / dif.Length() * 0.5f + 0.5f);
                                        vibL = 1 - vibR;
                                        vibR *= vib;
                                        vibL *= vib;
                                    }
                                    else
                                    {
                                        vibL = (float)(dif.X / dif.Length() * 0.5f + 0.5f);
                                        vibR = 1 - vibL;
                                        vibR *= vib;
                                        vibL *= vib;
                                    }
                                    ((Thing)obj[2][0]).vibrate.AddVib(vibL, vibR);

                                    Explosion exp = new Explosion(o.pos, ((Bomb)o).explosionRadius * 2);
                                    explosions = AddObject(explosions, exp);

                                    float pan = (((o.pos.X) - scroll.X) / Game1.scrW - 0.5f) * 2;
                                    if (((Bomb)o).nuclear)
                                    {
                                        Game1.audio.currentSong.Stop();
                                    }
                                    Game1.audio.PlayExplosionSound(pan);

                                    // Stored as a negative number, so the polygon work starts one
                                    // frame later.
                                    polysToFinish = -((Bomb)o).polysChanged;

                                    // Every Thing's current body velocity is saved so it can be
                                    // written back after the blast work; see BEENASPLOSION.
                                    for (int i = 0; i < obj[2].Length; i++)
                                    {
                                        BEENASPLOSION = true;
                                        ((Thing)obj[2][i]).MAINTAINSPEEDYOUCUNT = obj[2][i].body.LinearVelocity;
                                    }
                                }
                            }

                            // The body is freed and the object removed from its bucket. k is
                            // stepped back because the bucket shrank and the next object now sits
                            // at index k.
                            o.body.Dispose();
                            obj = RemoveObject(obj, o);
                            k--;
                        }
                        // After each Thing, bombs more than 10 pixels beyond the level's left,
                        // right or bottom edge are flagged for quiet removal. Nothing is checked
                        // above the level.
                        if (j == 2)
                        {
                            foreach (GameObject o2 in obj[1])
                            {
                                if (o2.pos.X < -10 || o2.pos.X > level.size.X + 10 || o2.pos.Y > level.size.Y + 10)
                                {
                                    o2.remove = true;
                                    ((Bomb)o2).quiet = true;
                                }
                            }
                        }
                    }
                }

                // Explosions of size 0 are removed after 60 steps and all others after 120.
                for (int j = 0; j < explosions.Length; j++)
                {
                    if (explosions[j].size == 0)
                    {

                        if (explosions[j].step > 60)
                        {
                            explosions = RemoveObject(explosions, j);
                        }
                    }
                    else if (explosions[j].step > 120)
                    {
                        explosions = RemoveObject(explosions, j);
                    }
                }
                #endregion

                // While the win screen runs, the rumble is stopped and every Thing's speed and
                // spin are zeroed each frame.
                if (won > 0)
                {
                    ((Thing)obj[2][0]).vibrate.StopVib();
                    Microsoft.Xna.Framework.Input.GamePad.SetVibration(Game1.pi, 0, 0);
                    foreach (GameObject o in obj[2])
                    {
                        Thing t = (Thing)o;
                        t.speed = Vector2.Zero;
                        t.rotSp = 0;
                    }
                }
                // Progress is updated only on the frame won equals 1, because won is incremented
                // below on every later frame.
                if (won == 1 && !credits)
                {
                    bool wasNew;
                    if (levels[levelIndex].state == 1)
                    {
                        wasNew = true;
                    }
                    else
                    {
                        wasNew = false;
                    }
                    showCredits = false;
                    // A first win moves the level from state 1 to 2. showCredits stays true only
                    // if every level is then at state 2 or more.
                    if (levels[levelIndex].state == 1)
                    {
                        showCredits = true;
                        levels[levelIndex].state = 2;
                        for (int i = 0; i < levels.Length; i++)
                        {
                            if (levels[i].state < 2)
                            {
                                showCredits = false;
                                break;
                            }
                        }
                    }
                    star = false;
                    // The star needs the time, rounded down to 10 ms, within the target and the
                    // bombs within the target. For example, 12345.6 ms counts as 12340. A star
                    // sets state 3 on replays too.
                    if (timer - timer % 10 <= level.targetTime && bombsUsed <= level.targetBombs)
                    {
                        star = true;
                        levels[levelIndex].state = 3;
                    }

                    // On a first win, the first locked levels in table order become state 1: two
                    // of them, or one after level 0 or 1. On a replay the scan stops at the first
                    // locked level and unlocks nothing. A newly unlocked level on a higher page
                    // raises settingsUnlocked, and reaching page 3 queues the manual screen.
                    // nukeLockCount counts only the levels scanned before the loop stops.
                    int unlock = 0;
                    int nukeLockCount = 0;
                    for (int i = 0; i < levels.Length; i++)
                    {
                        if (levels[i].state == 3)
                        {
                            nukeLockCount++;
                        }
                        if (levels[i].state == 0)
                        {
                            if (wasNew)
                            {
                                levels[i].state = 1;
                                if (levels[i].setting > settingsUnlocked)
                                {
                                    settingsUnlocked = levels[i].setting;
                                    if (settingsUnlocked == 3)
                                    {
                                        unlockedManual = 1;
                                    }
                                }
                                unlock++;
                                if (unlock == 2 || (unlock == 1 && levelIndex < 2))
                                {
                                    break;
                                }
                            }
                            else
                            {
                                break;
                            }

                        }

                    }

                    // In the full game, a star on every level enables the nuclear bomb and queues
                    // its screen if it was not already on. faceUnlocked becomes 4 plus half the
                    // star count, capped at the last face index; a rise queues the face-parts
                    // screen as a negated index. Progress is then saved.
                    if (!Microsoft.Xna.Framework.GamerServices.Guide.IsTrialMode)
                    {
                        if (nukeLockCount == levels.Length)
                        {
                            if (!nuclear)
                            {
                                unlockedNuclear = 1;
                            }
                            nuclear = true;
                        }
                        int newFaceUnlocked = 4 + (nukeLockCount / 2);
                        if (newFaceUnlocked >= FaceDesigner.faces.Length)
                        {
                            newFaceUnlocked = FaceDesigner.faces.Length-1;
                        }
                        if (newFaceUnlocked > faceUnlocked)
                        {
                            newUnlocks = true;
                            unlockedFaceParts = -1*newFaceUnlocked;
                        }

                        faceUnlocked = newFaceUnlocked;

                        LevelSelectLevel.SaveStatus(levels);
                    }
                }
                // Once the fade is complete, the credits level returns straight to level select.
                // Otherwise each A press moves through the queued screens: manual (1 to 2), then
                // face parts (flipped positive in the same press that clears the manual flag),
                // then nuclear (1 to 2), then leaving.
                if (won >= winFade)
                {
                    if (credits)
                    {
                        LoadLevSel(false);
                    }
                    else
                    {
                        if (input.A.pressed == 1)
                        {
                            if (unlockedManual == 1)
                            {
                                unlockedManual = 2;
                            }
                            else
                            {
                                unlockedManual = 0;
                                if (unlockedFaceParts < 0)
                                {
                                    unlockedFaceParts *= -1;
                                }
                                else
                                {
                                    if (unlockedNuclear == 1)
                                    {
                                        unlockedNuclear = 2;
                                    }
                                    else
                                    {
                                        // When leaving, showCredits leads to the credits in the
                                        // full game. In trial mode it opens the buy screen if the
                                        // signed-in profile is on Live and may purchase, and
                                        // otherwise returns to level select.
                                        if (showCredits)
                                        {
                                            if (Microsoft.Xna.Framework.GamerServices.Guide.IsTrialMode)
                                            {
                                                if (Microsoft.Xna.Framework.GamerServices.Gamer.SignedInGamers[Game1.pi] != null && Microsoft.Xna.Framework.GamerServices.Gamer.SignedInGamers[Game1.pi].IsSignedInToLive && Microsoft.Xna.Framework.GamerServices.Gamer.SignedInGamers[Game1.pi].Privileges.AllowPurchaseContent)
                                                {
                                                    Game1.showBuyScreen = true;
                                                }
                                                if (!Game1.showBuyScreen)
                                                {
                                                    LoadLevSel(false);
                                                    input.A.pressed = 0;
                                                }
                                            }
                                            else
                                            {
                                                canGotoCredits = true;
                                                LoadCredits();
                                            }
                                        }
                                        else
                                        {
                                            LoadLevSel(false);
                                            input.A.pressed = 0;
                                        }
                                    }
                                }
                            }

                        }
                    }
                }
                else if (won > 0)
                {
                    // won counts the frames of the win fade; Draw uses won / winFade as the
                    // overlay alpha.
                    won++;
                }
                // Nothing below runs once the level is won, so input, nuke effects and scrolling
                // stop.
                if (won > 0)
                {
                    return;
                }

                // After a nuke, each on-screen Thing has a 1-in-15 chance per frame of a small
                // explosion somewhere in its upper half. A 1-in-5 chance per frame adds one at a
                // random x on the bottom screen edge.
                if (hasBeenNuked)
                {
                    foreach (GameObject o in obj[2])
                    {
                        if (o.onScreen > 0 && !o.ignore && Game1.rnd.Next(15) == 1)
                        {
                            Vector2 poss = o.pos;
                            poss.X += Game1.rnd.Next((int)o.size) - o.size / 2;
                            poss.Y += Game1.rnd.Next((int)o.size / 2) - o.size / 4;
                            poss.Y -= o.size / 4;
                            Explosion exp = new Explosion(poss, o.size / 100, true);
                            explosions = AddObject(explosions, exp);
                        }
                    }
                    if (Game1.rnd.Next(5) == 1)
                    {
                        Vector2 pos = new Vector2(Game1.rnd.Next(0, Game1.scrW), Game1.scrH);
                        pos += scroll2;
                        Explosion exp = new Explosion(pos, Game1.rnd.Next(2, 5), true);
                        explosions = AddObject(explosions, exp);
                    }
                }
                // When not aiming, the crosshair alpha drops by 0.1 per frame to 0. While aiming
                // it rises by 0.1 per frame to 1.
                if (!crosshairOn)
                {
                    if (crosshairAlpha > 0.1f)
                    {
                        crosshairAlpha -= 0.1f;
                    }
                    else
                    {
                        crosshairAlpha = 0;
                    }
                }
                crosshairOn = false;
                // Aiming with the right stick also marks the right-stick hint as seen (levels
                // above 1). On level 2, the tip is dropped once a bomb has been used.
                if (input.rStick.Length() > 0.5)
                {
                    if (levelIndex > 1)
                    {
                        TipShown = true;
                    }
                    if (levelIndex == 2 && bombsUsed > 0)
                    {
                        showtip = false;
                    }

                    // The crosshair sits at twice the player's size from its centre in the stick's
                    // direction.
                    crosshairOn = true;
                    crosshairPos = input.rStick;
                    crosshairPos.Normalize();
                    crosshairPos *= obj[2][0].size * 2;
                    if (crosshairAlpha < 0.9f)
                    {
                        crosshairAlpha += 0.1f;
                    }
                    else
                    {
                        crosshairAlpha = 1;
                    }
                    // atan2(-x, y) inverts the facing vector (−sin r, cos r) used for throws, so
                    // the body turns until its firing direction follows the stick.
                    float desRot = (float)Math.Atan2(-input.rStick.X, input.rStick.Y);
                    while (desRot > Math.PI)
                    {
                        desRot -= (float)(Math.PI * 2);
                    }
                    while (desRot < -Math.PI)
                    {
                        desRot += (float)(Math.PI * 2);
                    }
                    // Both angles are wrapped into −π to π, and the target is then shifted by 2π
                    // to lie within π of the body angle, so the turn takes the short way. For
                    // example, a body at 3.0 with a target of −3.0 gets a target of about 3.28.
                    while (obj[2][0].body.Rotation > Math.PI)
                    {
                        obj[2][0].body.Rotation -= (float)(Math.PI * 2);
                    }
                    while (obj[2][0].body.Rotation < -Math.PI)
                    {
                        obj[2][0].body.Rotation += (float)(Math.PI * 2);
                    }
                    while (desRot - obj[2][0].body.Rotation > Math.PI)
                    {
                        desRot -= (float)(Math.PI * 2);
                    }
                    while (desRot - obj[2][0].body.Rotation < -Math.PI)
                    {
                        desRot += (float)(Math.PI * 2);
                    }
                    // The turn rate is the stick length / 3 per frame unit, so a full push turns
                    // about 0.33 radians per frame. The turn lands exactly on the target when it
                    // is closer than one step. Angular velocity is zeroed and forcedAngle is 2
                    // while aiming, back to 0 when not.
                    float sp = input.rStick.Length() / 3 * timeMultilple;
                    if (Math.Abs(obj[2][0].body.Rotation - desRot) < sp)
                    {
                        obj[2][0].body.Rotation = desRot;
                    }
                    else if (obj[2][0].body.Rotation > desRot + sp)
                    {
                        obj[2][0].body.Rotation -= sp;
                    }
                    else
                    {
                        obj[2][0].body.Rotation += sp;
                    }
                    obj[2][0].body.AngularVelocity = 0;
                    obj[2][0].forcedAngle = 2;

                    // Aiming while rolling on a floor-like surface (contact this frame, surface
                    // facing up, moving more sideways than vertically) brakes the body. The factor
                    // is sqrt(1 − friction) per frame unit, so friction 0.36 keeps 80% of the
                    // speed.
                    if (Math.Abs(obj[2][0].body.LinearVelocity.Y) < Math.Abs(obj[2][0].body.LinearVelocity.X)
                        && jumpTime == 0 && obj[2][0].surfaceAngle.Y < 0)
                    {
                        float s = (float)Math.Pow(Math.Sqrt(1 - obj[2][0].surfaceFriction), timeMultilple);
                        obj[2][0].body.LinearVelocity *= s;
                    }
                }
                else
                {
                    obj[2][0].forcedAngle = 0;

                    float angleLimit = (float)Math.PI / 2;
                    if (Math.Abs(obj[2][0].jumpAngle.X) >= -obj[2][0].jumpAngle.Y)
                    {
                        angleLimit /= 2;
                    }
                    if (input.lStick != Vector2.Zero && !firstFrame)
                    {
                        // The level 0 tip is dropped once the left stick is used after 500 ms of
                        // play.
                        if (levelIndex == 0 && timer > 500)
                        {
                            showtip = false;
                        }
                        // Torque steering starts at 0.35 per frame unit. It is raised by 1 +
                        // |surfaceAngle.X| when pushing against the slope's normal and doubled
                        // when the spin is zero or opposed to the push. It is withheld when
                        // already spinning with the push faster than 8.25π radians per second. The
                        // torque scales with mass × size / 10.
                        float ch = 0.35f * timeMultilple;
                        if (obj[2][0].surfaceAngle.X * input.lStick.X < 0)
                        {
                            ch *= 1 + (float)Math.Abs(obj[2][0].surfaceAngle.X);
                        }

                        bool flyingCap = false;
                        if (obj[2][0].body.AngularVelocity * input.lStick.X <= 0)
                        {
                            ch *= 2;
                        }
                        else if (Math.Abs(obj[2][0].body.AngularVelocity) > 8.25 * Math.PI)
                        {
                            flyingCap = true;
                        }
                        if (!flyingCap)
                        {
                            obj[2][0].body.ApplyTorque(input.lStick.X * ch * (obj[2][0].body.Mass * (obj[2][0].size / 10)));
                        }

                        flyingCap = false;

                        // A sideways push is added too. On surfaces more than 45° from flat it
                        // uses base 0.1 and stops once moving with the stick faster than 3 units
                        // per second. On flatter ground the base is 0.3: it is cut to 30% when
                        // friction is under 0.1, doubled when reversing, and withheld above 3
                        // units per second with the stick.
                        if (obj[2][0].surfaceAngle.Y > -Math.Abs(obj[2][0].surfaceAngle.X))
                        {
                            ch = 0.1f * timeMultilple;
                            if (obj[2][0].body.LinearVelocity.X * input.lStick.X <= 0)
                            {
                                ch *= 1;
                            }
                            else if (Math.Abs(obj[2][0].body.LinearVelocity.X) > 3)
                            {
                                flyingCap = true;
                            }
                            if (!flyingCap)
                            {
                                obj[2][0].body.ApplyLinearImpulse(new Vector2(input.lStick.X * ch * obj[2][0].body.Mass, 0));
                            }
                        }
                        else
                        {
                            ch = 0.3f * timeMultilple;
                            if (obj[2][0].surfaceFriction < 0.1)
                            {
                                ch *= 0.3f;
                            }
                            else if (obj[2][0].body.LinearVelocity.X * input.lStick.X <= 0)
                            {
                                ch *= 2;
                            }
                            else if (Math.Abs(obj[2][0].body.LinearVelocity.X) > 3)
                            {
                                flyingCap = true;
                            }

                            if (!flyingCap)
                            {
                                obj[2][0].body.ApplyLinearImpulse(new Vector2(input.lStick.X * ch * obj[2][0].body.Mass, 0));
                            }
                        }

                    }
                }
                if (input.A.hold == 1)
                {
                    // Impulses apply while A has been held for fewer than 16 frames and contact
                    // was recent (jumpTime below 25). Each impulse sets jumpTime to 23, and
                    // contact analysis is off once jumpSpeed decays, so jumpTime reaches only 24
                    // before the next impulse. A held jump therefore lasts until canJump reaches
                    // 16.
                    if (canJump < 16 && jumpTime < 25)
                    {
                        // The impulse is skipped when the player is already rising faster than 2.5
                        // × maxJumpSpeed, unless it is bouncing. canJump is then raised to at
                        // least 5, which shortens the window.
                        if (obj[2][0].body.LinearVelocity.Y > -(obj[2][0].maxJumpSpeed * 2.5) || bouncing)
                        {
                            // On surfaces within 45° of flat, the direction is the surface normal
                            // plus (0, −1 + stick Y), with the normal's X removed when pushing
                            // against the slope. When falling faster than sliding there is no
                            // jump; otherwise it is the normal plus straight up. On flat ground
                            // (0, −1) with the stick centred, this gives (0, −2), which normalises
                            // to straight up.
                            Vector2 a = obj[2][0].surfaceAngle;
                            if (obj[2][0].surfaceAngle.Y <= -Math.Abs(obj[2][0].surfaceAngle.X))
                            {
                                if (obj[2][0].surfaceAngle.X * input.lStick.X < 0)
                                    a += new Vector2(-a.X, -1 + input.lStick.Y);
                                else
                                    a += new Vector2(0, -1 + input.lStick.Y);
                            }
                            else if (obj[2][0].body.LinearVelocity.Y > Math.Abs(obj[2][0].body.LinearVelocity.X))
                            {
                                a *= 0;
                            }
                            else
                                a += new Vector2(0, -1);
                            if (a != Vector2.Zero)
                            {
                                a.Normalize();
                                if (levelIndex == 1)
                                {
                                    showtip = false;
                                }
                                // The impulse is 0.075 × jumpSpeed × mass × sqrt(size) ×
                                // multiplier, and jumpSpeed shrinks by 0.75 per frame unit. Over
                                // 16 frames the impulses total about four times the first one (1 +
                                // 0.75 + 0.56 + ...).
                                obj[2][0].body.ApplyLinearImpulse(a * (obj[2][0].jumpSpeed * 0.075f) * obj[2][0].body.Mass * (float)Math.Sqrt(obj[2][0].size) * timeMultilple);
                                obj[2][0].jumpSpeed *= (float)Math.Pow(0.75f, timeMultilple);
                                canJump++;
                                jumpTime = 23;
                            }

                        }
                        else
                        {
                            if (canJump < 5)
                            {
                                canJump = 5;
                            }
                            canJump++;
                        }
                    }
                    else
                    {
                        // Outside the window, holding A pushes canJump to at least 10 and keeps it
                        // climbing, so no new jump starts until A is released.
                        if (canJump < 10)
                        {
                            canJump = 10;
                        }
                        canJump++;
                    }
                }
                else
                {
                    // Releasing A restores jumpSpeed, which also re-enables contact analysis, and
                    // resets canJump.
                    obj[2][0].jumpSpeed = obj[2][0].maxJumpSpeed;
                    canJump = 0;
                }
                // The nuclear bomb (RB, once every level is starred) is thrown at the crosshair if
                // aiming, otherwise along the facing. The player is pushed back, and the bomb
                // inherits 1.1 × the player's velocity. bombsUsed becomes infinity, so the level
                // can no longer earn a star.
                if (input.RB.pressed > 0.5 && nuclear)
                {

                    Vector2 dir = new Vector2(0, 0);
                    if (crosshairOn)
                    {
                        dir = crosshairPos;
                    }
                    else
                    {
                        dir.X = -(float)Math.Sin(obj[2][0].rot);
                        dir.Y = (float)Math.Cos(obj[2][0].rot);
                    }
                    dir.Normalize();
                    obj[2][0].body.ApplyLinearImpulse(-dir);
                    Vector2 pos = dir * ((Thing)obj[2][0]).radius;
                    // The bomb starts radius − 15 from the centre, or 15 − radius when that is
                    // larger. For example, radius 25 gives 10 and radius 10 gives 5.
                    Vector2 pos2 = dir * (float)Math.Max(((Thing)obj[2][0]).radius - 15, -((Thing)obj[2][0]).radius + 15);
                    float dist = pos.Length();
                    pos.Normalize();
                    pos *= (float)Math.Sqrt(dist) * 14;
                    Bomb b = new Bomb(obj[2][0].pos + pos2, pos, 0, (float)(Math.Sqrt(Math.Sqrt(obj[2][0].size)) * 2.5) / 10, obj[2][0].size + (float)Math.Sqrt(obj[2][0].size));
                    b.InitialiseBody(world);
                    b.body.LinearVelocity += obj[2][0].body.LinearVelocity * 1.1f; 

                    obj[2][0].body.ApplyLinearImpulse(-(pos / 16));

                    ((Thing)obj[2][0]).face.mouthType = 10;
                    b.tex = bombn;
                    b.nuclear = true;
                    obj = AddObject(obj, b);
                    bombsUsed = float.PositiveInfinity;
                }
                // A normal bomb (RT) inherits 1.1 × the player's velocity only when the player is
                // moving within about 45° of the throw direction (dot product above 0.7).
                if (input.RT.pressed > 0.5)
                {
                    Vector2 dir = new Vector2(0, 0);
                    if (crosshairOn)
                    {
                        dir = crosshairPos;
                    }
                    else
                    {
                        dir.X = -(float)Math.Sin(obj[2][0].rot);
                        dir.Y = (float)Math.Cos(obj[2][0].rot);
                    }
                    dir.Normalize();
                    Vector2 pos = dir * ((Thing)obj[2][0]).radius;
                    Vector2 pos2 = dir * (float)Math.Max(((Thing)obj[2][0]).radius - 10, -((Thing)obj[2][0]).radius + 10);
                    float dist = pos.Length();
                    pos.Normalize();
                    pos *= (float)Math.Sqrt(dist) * 14;
                    Bomb b = new Bomb(obj[2][0].pos + pos2, pos, 0, obj[2][0].body.Mass * 0.15f, obj[2][0].size + (float)Math.Sqrt(obj[2][0].size));
                    b.InitialiseBody(world);

                    Vector2 movement = obj[2][0].body.LinearVelocity;
                    if (movement.LengthSquared() > 0)
                    {
                        Vector2 direction = b.body.LinearVelocity;
                        direction.Normalize();
                        movement.Normalize();
                        float dot = Vector2.Dot(movement, direction);
                        if (dot > 0.7f)
                        {
                            b.body.LinearVelocity += obj[2][0].body.LinearVelocity * 1.1f;

                        }


                    }

                    obj[2][0].body.ApplyLinearImpulse(-(pos / 16));

                    ((Thing)obj[2][0]).face.mouthType = 10;
                    b.tex = bomb;
                    obj = AddObject(obj, b);
                    bombsUsed ++;
                }
                // With LT, once settingsUnlocked reaches 3, a bomb built with bombm1 and bombm2 is
                // thrown along the facing, never at the crosshair, and always inherits 1.1 × the
                // player's velocity.
                if (input.LT.pressed > 0.5 && settingsUnlocked >= 3)
                {

                    Vector2 dir = new Vector2(0, 0);
                    dir.X = -(float)Math.Sin(obj[2][0].rot);
                    dir.Y = (float)Math.Cos(obj[2][0].rot);
                    dir.Normalize();
                    obj[2][0].body.ApplyLinearImpulse(dir * -0.5f);
                    Vector2 pos = dir * ((Thing)obj[2][0]).radius;
                    Vector2 pos2 = dir * (float)(((Thing)obj[2][0]).radius - 15);
                    float dist = pos.Length();
                    pos.Normalize();
                    pos *= (float)Math.Sqrt(dist) * 14;
                    Bomb b = new Bomb(obj[2][0].pos + pos2, pos, 0, obj[2][0].body.Mass * 0.15f, obj[2][0].size + (float)Math.Sqrt(obj[2][0].size), bombm1, bombm2);
                    b.InitialiseBody(world);
                    b.body.LinearVelocity += obj[2][0].body.LinearVelocity * 1.1f; 

                    obj[2][0].body.ApplyLinearImpulse(-(pos / 16));

                    ((Thing)obj[2][0]).face.mouthType = 10;
                    b.tex = bombm1;
                    obj = AddObject(obj, b);
                    bombsUsed++;
                    // When the bomb bucket holds more than 16 bombs after the add, the first one
                    // in the bucket is flagged for quiet removal, so it is removed on the next
                    // frame.
                    if (obj[1].Length > 16)
                    {
                        obj[1][0].remove = true;
                        ((Bomb)obj[1][0]).quiet = true;
                    }
                }
                // LB gives every bomb whose flashTimer is 0 or more the values 999, 998 and so on
                // in bucket order, so earlier bombs get larger values.
                if (input.LB.pressed == 1)
                {
                    int fTimer = 999;
                    foreach (GameObject o in obj[1])
                    {
                        if (((Bomb)o).flashTimer >= 0)
                        {
                            ((Bomb)o).flashTimer = fTimer;
                            fTimer--;
                        }
                    }
                }
                // Holding a trigger keeps the player's mouthType at 10, the same value set when a
                // bomb is thrown.
                if (input.RT.hold > 0.5)
                {
                    ((Thing)obj[2][0]).face.mouthType = 10;
                }
                if (input.LT.hold > 0.5 && settingsUnlocked >= 3)
                {
                    ((Thing)obj[2][0]).face.mouthType = 10;
                }
                calcScroll(obj[2][0].pos);
            }
        }

        /// <summary>
        /// Keeps the player in the middle third of the screen. Outside that box, the view shifts by
        /// the overshoot at once. Inside it, the view drifts one pixel per frame toward centring
        /// whenever the player is more than 20 pixels off centre. With a 1280-wide screen the box
        /// spans x 426 to 852, so a screen x of 900 moves the view 48 pixels right.
        /// </summary>
        private void calcScroll(Vector2 pos)
        {
            Vector2 screenPos = pos - scroll;
            Rectangle centerBox = new Rectangle(Game1.scrW / 3, Game1.scrH / 3, Game1.scrW / 3, Game1.scrH / 3);
            // While the player is above y = 0, the box becomes the top third of the screen, so the
            // view rises to keep the player there.
            if (pos.Y < 0)
            {
                centerBox.Y = 0;
            }
            Vector2 move = Vector2.Zero;
            if (!centerBox.Contains((int)screenPos.X, (int)screenPos.Y))
            {
                if (screenPos.X > centerBox.Right)
                {
                    move.X = screenPos.X - centerBox.Right;
                }
                else if (screenPos.X < centerBox.Left)
                {
                    move.X = screenPos.X - centerBox.Left;
                }
                if (screenPos.Y > centerBox.Bottom)
                {
                    move.Y = screenPos.Y - centerBox.Bottom;
                }
                else if (screenPos.Y < centerBox.Top)
                {
                    move.Y = screenPos.Y - centerBox.Top;
                }
            }
            if (move.X > -1 &&  move.X < 1)
            {
                if (screenPos.X > Game1.scrW / 2 + 20)
                {
                    move.X = 1;
                }
                else if (screenPos.X < Game1.scrW / 2 - 20)
                {
                    move.X = -1;
                }
            }
            if (move.Y > -1 && move.Y < 1)
            {
                if (screenPos.Y > Game1.scrH / 2 + 20)
                {
                    move.Y = 1;
                }
                else if (screenPos.Y < Game1.scrH / 2 - 20)
                {
                    move.Y = -1;
                }
            }
            Scroll(move);
        }

        /// <summary>
        /// Adds move, then clamps the view within the level on the right, bottom and left. The top
        /// is not clamped, so scroll.Y can go negative while following a player above the level.
        /// For a 3000-wide level on a 1280-wide screen, scroll.X stays between 0 and 1720.
        /// </summary>
        void Scroll(Vector2 move)
        {
            scroll += move;
            if (scroll.X + Game1.scrW > level.size.X)
            {
                scroll.X = level.size.X - Game1.scrW;
            }
            if (scroll.Y + Game1.scrH > level.size.Y)
            {
                scroll.Y = level.size.Y - Game1.scrH;
            }
            if (scroll.X < 0)
            {
                scroll.X = 0;
            }
        }

        /// <summary>
        /// Draws the screen that matches Update's state: a loading or level-info screen while
        /// iLoading is above -1, otherwise the face designer, the level-select map or the level.
        /// The win overlay and the cake pickup animation follow. It also advances purely visual
        /// counters, and when the win screen finishes fading in it frees the polygon textures once.
        /// </summary>
        public void Draw(Render3D r, Texture2D dot, SpriteFont f)
        {
            if (iLoading > -1)
            {
                // While choosingLevel, only the loading text is shown.
                if (choosingLevel)
                {
                    msg_loading.Draw(r, f);
                    return;
                }
                r.AddTex(loading, 0, new Vector2(0, 0));
                msg_level.Draw(r, f);
                r.addString(f, "x " + levInfo.cakes.ToString(), 0, new Vector2(480, 360), 1, Color.Gold);
                // levInfo.time is in milliseconds. For example, 83456 gives m = 1 and s = 23 +
                // 0.456, shown as "01:23.46".
                float s = levInfo.time / 1000 % 60; int m = levInfo.time / 60000; float ms = levInfo.time % 1000;

                s += ms / 1000;
                string time = m.ToString("00") + ":" + s.ToString("00.##");
                r.addString(f, time, 0, new Vector2(1030, 397), 1, Color.Gold);

                r.addString(f, "x " + levInfo.bombs.ToString(), 0, new Vector2(1015, 500), 1, Color.Gold);
                // At step 99 the A prompt pulses between 0.5 and about 1 in steps of 0.02.
                if (iLoading == 99)
                {
                    if (butAlphUp)
                    {
                        butAlph += 0.02f;
                        if (butAlph >= 0.99)
                        {
                            butAlphUp = false;
                        }
                    }
                    else
                    {
                        butAlph -= 0.02f;
                        if (butAlph <= 0.5)
                        {
                            butAlphUp = true;
                        }
                    }
                    if (!TipShown && levelIndex > 1)
                    {
                        msg_rstick.Draw(r, f);
                    }
                    r.AddTex(pressA, 20, new Vector2(Game1.scrW / 2, Game1.scrH - 100), 1, Color.White, butAlph, 0, new Vector2(pressA.Width / 2, pressA.Height / 2));
                    return;
                }
                msg_loading.Draw(r, f);
                if (!TipShown && levelIndex > 1)
                {
                    msg_rstick.Draw(r, f);
                }
                return;
            }
            if (makingFace)
            {
                faceMaker.Draw(r, faceUnlocked);
            }
            else if (choosingLevel)
            {
                // The nuke flag is cleared every time the level-select map is drawn.
                hasBeenNuked = false;
                // The current page is drawn at offset movingLevSel, with its neighbours one screen
                // width to either side, so a slide shows both pages moving.
                if (levSelScreen < levSelTex.Length - 1)
                {
                    r.AddTex(levSelTex[levSelScreen + 1], 0, new Vector2(movingLevSel + Game1.scrW, 0));
                }
                r.AddTex(levSelTex[levSelScreen], 0, new Vector2(movingLevSel, 0));


                if (levSelScreen > 0)
                {
                    r.AddTex(levSelTex[levSelScreen - 1], 0, new Vector2(movingLevSel - Game1.scrW, 0));
                }

                foreach (LevelSelectLevel level in levels)
                {
                    // Levels on an adjacent page are shifted by a screen width, and levels on any
                    // other page are skipped.
                    int hd = movingLevSel;
                    if (level.setting == levSelScreen - 1)
                    {
                        hd -= Game1.scrW;
                    }
                    else if (level.setting == levSelScreen + 1)
                    {
                        hd += Game1.scrW;
                    }
                    else if (level.setting != levSelScreen)
                    {
                        continue;
                    }
                    // States 0 to 3 use the lock, new, done and star badges.
                    if (level.state == 0)
                    {
                        level.Draw(r, levSelLevTex0, levSelLock, hd);
                    }
                    else if (level.state == 1)
                    {
                        level.Draw(r, levSelLevTex1, levSelNew, hd);
                    }
                    else if (level.state == 2)
                    {
                        level.Draw(r, levSelLevTex1, levSelDone, hd);
                    }
                    else if (level.state == 3)
                    {
                        level.Draw(r, levSelLevTex1, levSelStar, hd);
                    }
                }

                levSelThing.Draw(r, dot,scroll2);
                if (levelIndex >=0 && movingLevSel==0)
                {
                    levName.Draw(r);
                }
                // Arrows appear only while the page is still. The right arrow is also shown on the
                // last page once the credits can be reached.
                if (movingLevSel == 0)
                {
                    if (levSelScreen > 0)
                    {
                        levSelArrowL.Update(new Vector2(-1, 0));
                        levSelArrowL.Draw(r, arrowTex);
                    }
                    if (levSelScreen < settingsUnlocked || canGotoCredits)
                    {
                        levSelArrowR.Update(new Vector2(1, 0));
                        levSelArrowR.Draw(r, arrowTex);
                    }
                }
                // On the map, butAlph pulses between 0.3 and 0.6.
                if (butAlphUp)
                {
                    butAlph += 0.02f;
                    if (butAlph >= 0.6)
                    {
                        butAlph = 0.6f;
                        butAlphUp = false;
                    }
                }
                else
                {
                    butAlph -= 0.02f;
                    if (butAlph <= 0.3)
                    {
                        butAlphUp = true;
                    }
                }
                if (newUnlocks)
                {
                    r.AddTex(levSelThing.face.bigface, 10, new Vector2(Game1.scrW - 220, 72), 1f / 8, Color.White, butAlph, 0, Vector2.Zero);
                    r.AddTex(pressY, 10, new Vector2(Game1.scrW - 178, 72), 1, Color.White, butAlph, 0, Vector2.Zero);
                }
            }
            else if (won < winFade)
            {
                settings[level.setting].Draw(r, scroll, level.size, levelIndex == 38);
                // calcScroll also runs here, so the view moves in both Update and Draw each frame.
                calcScroll(obj[2][0].pos);

                // Screen shake applies while a size-0 explosion is in its first 10 steps. scroll2
                // is pushed alternately by +(10 − step) and −(10 − step) on both axes, e.g. +10,
                // −9, +8. scroll itself is untouched, so the shake affects only drawing.
                scroll2 = scroll;
                for (int i = 0; i < explosions.Length; i++)
                {
                    if (explosions[i].step < 10)
                    {
                        if (explosions[i].size == 0)
                        {
                            if (explosions[i].step % 2 == 0)
                            {
                                scroll2.X += 10 - explosions[i].step;
                                scroll2.Y += 10 - explosions[i].step;
                            }
                            else
                            {
                                scroll2.X -= 10 - explosions[i].step;
                                scroll2.Y -= 10 - explosions[i].step;
                            }
                        }
                    }
                    explosions[i].Draw(r, expTex, smkTex);
                }
                // Things are submitted from last to first, with the cakes after the rest, then
                // bombs, then polygons.
                for (int i = 2; i >= 0; i--)
                {
                    if (i == 2)
                    {
                        for (int j = obj[i].Length - 1; j >= 0; j--)
                        {
                            if (!level.winThings.Contains(j))
                            {
                                obj[i][j].Draw(r, dot, scroll2);
                            }
                        }
                        for (int k = 0; k < level.winThings.Length; k++)
                        {
                            obj[i][level.winThings[k]].Draw(r, dot, scroll2);
                        }
                    }
                    else
                    {
                        for (int j = 0; j < obj[i].Length; j++)
                        {
                            obj[i][j].Draw(r, dot, scroll2);
                        }
                    }

                }
                if (level.winThings.Length > 0 && !credits)
                {
                    arrow.Draw(r, arrowTex);
                }

                // The player ring turns by 0.01 radians per frame, and its alpha swings between
                // 0.2 and 0.8.
                markerRot += 0.01f;
                if (markerRot > Math.PI * 2)
                {
                    markerRot -= (float)(Math.PI * 2);
                }
                if (markerAlphUp)
                {
                    markerAlph += 0.01f;
                    if (markerAlph >= 0.8)
                    {
                        markerAlphUp = false;
                    }
                }
                else
                {
                    markerAlph -= 0.01f;
                    if (markerAlph <= 0.2)
                    {
                        markerAlphUp = true;
                    }
                }
                // The marker colour cycles one step per frame on byte channels. From yellow, R
                // falls to 0 (green); then R rises while G falls (red); then G rises back to
                // yellow. A full cycle is 765 frames.
                if (markercolDirection)
                {
                    if (markerCol.R >= 255)
                    {
                        markerCol.G += 1;
                        if (markerCol.G >= 255)
                        {
                            markercolDirection = false;
                        }
                    }
                    else
                    {
                        markerCol.R += 1;
                        if (markerCol.R > 0)
                        {
                            markerCol.G -= 1;
                        }
                    }
                }
                else
                {
                    markerCol.R -= 1;
                    if (markerCol.R <= 0)
                    {
                        markercolDirection = true;
                    }
                }
                // The crosshair is drawn at the player plus crosshairPos, scaled to half the
                // player's size and turning the other way twice as fast as the ring. The ring is
                // drawn 1.75 × the player's size.
                r.AddTex(crosshair, 10, obj[2][0].pos + crosshairPos, (obj[2][0].size / 2) / crosshair.Width, markerCol, crosshairAlpha, -markerRot * 2, new Vector2(crosshair.Width / 2, crosshair.Height / 2), true);
                r.AddTex(playerMarker, 10, obj[2][0].pos, (obj[2][0].size * 1.75f) / playerMarker.Width, markerCol * markerAlph, 1, markerRot, new Vector2(playerMarker.Width / 2, playerMarker.Height / 2), true);

                // Tips pulse slowly between 0.1 and 0.4. Each tip is held at alpha 0 until its
                // time threshold has passed; for example, level 0 shows the left-stick graphic
                // after 3 seconds.
                if (showtip)
                {
                    if (butAlphUp)
                    {
                        butAlph += 0.006f;
                        if (butAlph >= 0.4)
                        {
                            butAlphUp = false;
                        }
                    }
                    else
                    {
                        butAlph -= 0.006f;
                        if (butAlph <= 0.1)
                        {
                            butAlphUp = true;
                        }
                    }
                    if (levelIndex == 0)
                    {
                        if(timer>3000)
                            r.AddTex(lStick, 20, new Vector2(Game1.scrW / 2, Game1.scrH / 2), 2, Color.White, butAlph, 0, new Vector2(lStick.Width / 2, lStick.Height / 2));
                        else
                            butAlph = 0;
                    }
                    else if (levelIndex == 1)
                    {
                        if(timer>3000)
                            r.AddTex(pressA, 20, new Vector2(Game1.scrW / 2, Game1.scrH / 2), 2, Color.White, butAlph, 0, new Vector2(lStick.Width / 2, lStick.Height / 2));
                        else
                            butAlph = 0;
                    }
                    else if (levelIndex == 2)
                    {
                        if(timer>12000)
                        {
                            r.AddTex(rStick, 20, new Vector2(2300, Game1.scrH / 2), 2, Color.White, butAlph, 0, new Vector2(lStick.Width / 2, lStick.Height / 2));
                            r.AddTex(rTrig, 20, new Vector2(2375, Game1.scrH / 2), 2, Color.White, butAlph, 0, new Vector2(lStick.Width / 2, lStick.Height / 2));
                        }
                        else
                            butAlph = 0;
                    }
                    else if (levelIndex == 20)
                    {
                        // The level 20 tip is dropped once the player is left of x = 700.
                        if (obj[2][0].pos.X < 700)
                        {
                            showtip = false;
                        }
                        if(timer>6000)
                        {
                        r.AddTex(jumpArrow, 20, new Vector2(850, 1240), new Vector2(-0.2f, 0.2f), Color.White, butAlph, 0.2f, new Vector2(jumpArrow.Width/2,jumpArrow.Height/2));
                        r.AddTex(pressA, 20, new Vector2(736, 1150), 1, Color.White, butAlph, 0, new Vector2(pressA.Width/2,pressA.Height/2));
                        r.AddTex(jumpArrow, 20, new Vector2(930, 1030), new Vector2(0.2f, 0.2f), Color.White, butAlph, 0.35f, new Vector2(jumpArrow.Width / 2, jumpArrow.Height / 2));
                        r.AddTex(pressA, 20, new Vector2(1120, 1000), 1, Color.White, butAlph, 0, new Vector2(pressA.Width / 2, pressA.Height / 2));
                        r.AddTex(jumpArrow, 20, new Vector2(900, 800), new Vector2(-0.2f, 0.2f), Color.White, butAlph, 0f, new Vector2(jumpArrow.Width / 2, jumpArrow.Height / 2));
                        }
                        else
                            butAlph = 0;
                    }
                    else if (levelIndex == 13)
                    {
                        if(timer>60000)
                        {
                            r.AddTex(expTex, 20, new Vector2(3460, 2780), 1, Color.White, butAlph, 0, new Vector2(expTex.Width/2,expTex.Height/2));

                            r.AddTex(expTex, 20, new Vector2(3460, 2780), 1, Color.White, butAlph, 0, new Vector2(expTex.Width/2,expTex.Height/2));
                            r.AddTex(expTex, 20, new Vector2(3460, 2780), 1, Color.White, butAlph, 0, new Vector2(expTex.Width/2,expTex.Height/2));
                            r.AddTex(expTex, 20, new Vector2(3460, 2780), 1, Color.White, butAlph, 0, new Vector2(expTex.Width/2,expTex.Height/2));
                            r.AddTex(jumpArrow, 20, new Vector2(3580, 2720), new Vector2(0.2f, -0.2f), Color.White, butAlph, -1.4f, new Vector2(jumpArrow.Width / 2, jumpArrow.Height / 2));
                        }
                        // The level 13 tip is dropped once the player is between x 3350 and 3450
                        // and above y 2400.
                        if (obj[2][0].pos.X > 3350 && obj[2][0].pos.X < 3450 && obj[2][0].pos.Y < 2400)
                        {
                            showtip = false;
                        }
                    }
                }

                // The flash covers the screen with alpha flash / 6 and shrinks by one per frame.
                if (flash > 0)
                {
                    r.AddTex(flashTex, 0, new Vector2(0, 0), new Vector2(Game1.scrW, Game1.scrH), Color.White, flash / 6f, 0, Vector2.Zero);
                    flash--;
                }
            }


            // Every win overlay fades in with alpha won / winFade. The screen shown follows the
            // queue in Update: manual, then nuclear, then face parts, otherwise the results
            // screen.
            if (won > 0 && !credits)
            {
                if (unlockedManual == 2)
                {
                    r.AddTex(winManual, 0, new Vector2(0, 0), 1f, Color.White, won / winFade, 0, new Vector2(0, 0));
                    r.AddTex(level.things[0].face.bigface, 0, new Vector2(262, 522), 0.5f, Color.White, won / winFade, 3.9f, new Vector2(level.things[0].face.bigface.Width / 2, level.things[0].face.bigface.Height / 2));
                }
                else if (unlockedNuclear == 2)
                {
                    r.AddTex(winNuclear, 0, new Vector2(0, 0), 1f, Color.White, won / winFade, 0, new Vector2(0, 0));
                    r.AddTex(level.things[0].face.bigface, 0, new Vector2(262, 522), 0.5f, Color.White, won / winFade, 3.9f, new Vector2(level.things[0].face.bigface.Width / 2, level.things[0].face.bigface.Height / 2));
                }
                else if (unlockedFaceParts > 0)
                {
                    // mouthtime runs 0 to 50, and the first mouth shows for 25 of every 51 frames.
                    // blinktime runs 0 to 30, and the second eyes show for 3 of every 31 frames.
                    mouthtime++;
                    if (mouthtime > 50)
                    {
                        mouthtime = 0;
                    }
                    blinktime++;
                    if (blinktime > 30)
                    {
                        blinktime = 0;
                    }
                    r.AddTex(winFace, 0, new Vector2(0, 0), 1f, Color.White, won / winFade, 0, new Vector2(0, 0));

                    // unlockedFaceParts is positive here and indexes every FaceDesigner part
                    // table. Each part is drawn scaled to 250 pixels wide.
                    Texture2D hd = FaceDesigner.faces[unlockedFaceParts].tex;
                    r.AddTex(hd, 5, new Vector2(508, 219), 250f / hd.Width, Color.White, won / winFade, 0, new Vector2(hd.Width / 2, hd.Height / 2));

                    if (mouthtime < 25)
                        hd = FaceDesigner.mouths[unlockedFaceParts].tex;
                    else
                        hd = FaceDesigner.mouths2[unlockedFaceParts].tex;
                    r.AddTex(hd, 5, new Vector2(774, 219), 250f / hd.Width, Color.White, won / winFade, 0, new Vector2(hd.Width / 2, hd.Height / 2));

                    hd = FaceDesigner.noses[unlockedFaceParts].tex;
                    r.AddTex(hd, 5, new Vector2(1040, 219), 250f / hd.Width, Color.White, won / winFade, 0, new Vector2(hd.Width / 2, hd.Height / 2));

                    if (blinktime < 28)
                        hd = FaceDesigner.eyes[unlockedFaceParts].tex;
                    else
                        hd = FaceDesigner.eyes2[unlockedFaceParts].tex;
                    r.AddTex(hd, 5, new Vector2(240, 499), 250f / hd.Width, Color.White, won / winFade, 0, new Vector2(hd.Width / 2, hd.Height / 2));

                    hd = FaceDesigner.ears[unlockedFaceParts].tex;
                    r.AddTex(hd, 5, new Vector2(508, 499), 250f / hd.Width, Color.White, won / winFade, 0, new Vector2(hd.Width / 2, hd.Height / 2));

                    hd = FaceDesigner.hats[unlockedFaceParts].tex;
                    r.AddTex(hd, 5, new Vector2(774, 499), 250f / hd.Width, Color.White, won / winFade, 0, new Vector2(hd.Width / 2, hd.Height / 2));

                    hd = FaceDesigner.extras[unlockedFaceParts].tex;
                    r.AddTex(hd, 5, new Vector2(1040,499), 250f / hd.Width, Color.White, won / winFade, 0, new Vector2(hd.Width / 2, hd.Height / 2));

                }
                else
                {

                    // The results screen shows the spinning player face, a cross when no star was
                    // earned, the targets, and the player's time and bombs in green or red.
                    r.AddTex(win1, 0, new Vector2(0, 0), 1f, Color.White, won / winFade, 0, new Vector2(0, 0));
                    r.AddTex(level.things[0].face.bigface, 0, new Vector2(427, 232), 0.5f, Color.White, won / winFade, faceRot, new Vector2(level.things[0].face.bigface.Width / 2, level.things[0].face.bigface.Height / 2));
                    faceRot += 0.02f;

                    if (!star)
                    {
                        r.AddTex(cross, 10, new Vector2(853, 232), 1f, Color.White, won / winFade, 0, new Vector2(cross.Width / 2, cross.Height / 2));
                    }

                    if (faceRot > 6)
                    {
                        faceRot -= (float)(Math.PI * 2);
                    }

                    r.addString(f, "x " + level.targetBombs.ToString(), 0, new Vector2(854, 500), 1, Color.Gold * (won / winFade));


                    // The target time is cast to int before being split. For example, 45000 ms
                    // gives "00:45".
                    float s = (int)level.targetTime / 1000 % 60; int m = (int)level.targetTime / 60000; float ms = level.targetTime % 1000;

                    s += ms / 1000;
                    string time = m.ToString("00") + ":" + s.ToString("00.##");
                    r.addString(f, time, 0, new Vector2(854, 397), 1, Color.Gold * (won / winFade));

                    s = (int)timer / 1000 % 60; m = (int)timer / 60000; ms = ((int)timer % 1000);

                    s += ms / 1000;
                    string time2 = m.ToString("00") + ":" + s.ToString("00.##");

                    // The player's time and bomb count are green when within the target and red
                    // otherwise.
                    if (timer <= level.targetTime)
                        r.addString(f, time2, 0, new Vector2(427, 397), 1, Color.Green * (won / winFade));
                    else
                        r.addString(f, time2, 0, new Vector2(427, 397), 1, Color.Red * (won / winFade));

                    if (bombsUsed <= level.targetBombs)
                    {
                        r.addString(f, "x " + bombsUsed.ToString(), 0, new Vector2(427, 500), 1, Color.Green * (won / winFade));
                    }
                    else
                    {
                        r.addString(f, "x " + bombsUsed.ToString(), 0, new Vector2(427, 500), 1, Color.Red * (won / winFade));
                    }
                }
                // When won equals winFade, the polygon textures are freed and won is incremented,
                // so this runs once. This is why the return to level select passes false to
                // LoadLevSel.
                if (won >= winFade)
                {
                    if (won == winFade)
                    {
                        pixels = 0;
                        for (int j = 0; j < obj[0].Length; j++)
                        {
                            if (((Polygon)obj[0][j]).alphaTex != null)
                            {
                                ((Polygon)obj[0][j]).alphaTex.Dispose();
                            }
                            if (((Polygon)obj[0][j]).burnTex != null)
                            {
                                ((Polygon)obj[0][j]).burnTex.Dispose();
                            }
                            if (((Polygon)obj[0][j]).grassTex != null)
                            {
                                ((Polygon)obj[0][j]).grassTex.Dispose();
                            }
                            if (((Polygon)obj[0][j]).finishedTex != null)
                            {
                                ((Polygon)obj[0][j]).finishedTex.Dispose();
                            }
                            obj[0][j].drawn = false;
                            GC.Collect();
                        }
                        won++;
                    }
                    // The A prompt pulses between 0.5 and about 1 once the fade is complete.
                    if (butAlphUp)
                    {
                        butAlph += 0.02f;
                        if (butAlph >= 0.99)
                        {
                            butAlphUp = false;
                        }
                    }
                    else
                    {
                        butAlph -= 0.02f;
                        if (butAlph <= 0.5)
                        {
                            butAlphUp = true;
                        }
                    }
                    r.AddTex(pressA, 20, new Vector2(Game1.scrW / 2, Game1.scrH - 100), 1, Color.White, butAlph, 0, new Vector2(pressA.Width / 2, pressA.Height / 2));
                }
                else
                {
                    // During the fade the prompt stays hidden, and its ramp is reset so it starts
                    // rising from 0.
                    butAlph = 0;
                    butAlphUp = true;
                }

            }
            // The cake pickup animation grows the cake 1.2× per frame and stops once it passes
            // 1000 pixels; a 40-pixel cake passes that after 18 frames. Its alpha is 1 − size /
            // 1000, and it drifts toward the screen centre by size / 50 per axis per frame.
            if (bigCake >= 0)
            {
                Color col = Color.White;
                // After a nuke, the cake is drawn dark grey.
                if(hasBeenNuked)
                    col = new Color(40, 40, 40);

                r.AddTex(cake[bigCake], bigCakesize * 0.1f, bigCakePos - scroll2, bigCakesize / cake[bigCake].Width, col, 1 - bigCakesize / 1000, 0, new Vector2(cake[bigCake].Width / 2, cake[bigCake].Height / 2));
                bigCakesize *= 1.2f;
                if (bigCakesize > 1000)
                {
                    bigCake = -1;
                }
                if (bigCakePos.X - scroll2.X < Game1.scrW / 2 - 10)
                {
                    bigCakePos.X += bigCakesize / 50;
                }
                if (bigCakePos.X - scroll2.X > Game1.scrW / 2 + 10)
                {
                    bigCakePos.X -= bigCakesize / 50;
                }
                if (bigCakePos.Y - scroll2.Y < Game1.scrH / 2 - 10)
                {
                    bigCakePos.Y += bigCakesize / 50;
                }
                if (bigCakePos.Y - scroll2.Y > Game1.scrH / 2 + 10)
                {
                    bigCakePos.Y -= bigCakesize / 50;
                }
            }
        }
    }
}
