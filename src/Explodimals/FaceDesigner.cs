/*
 * Runs a controller-driven face editor with seven rows of part carousels (face, mouth, nose, eyes,
 * ears, hat, extra) and three colour sliders, shown over a live preview of the Character being
 * edited. The constructor sets up content, the sliders and the button tips, and Initialise loads
 * every part texture into static arrays shared by all instances. LoadFace must run before Update
 * or Draw, because both read currentFace. Update turns left-stick pushes into index and row
 * changes and right-stick motion into clamped part offsets, and sets horizMove or vertMove to
 * start a slide. Draw queues textures on a Render3D, animates blinking and mouth frames, and eases
 * those slide offsets back to zero.
 */
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.GamerServices;

using FarseerPhysics;
using FarseerPhysics.Dynamics;

namespace Explodimals
{
    /// <summary>
    /// Holds the editing state. The selected row is in select: 0 to 6 are the part rows in the
    /// order face, mouth, nose, eyes, ears, hat, extra, and 7 to 9 are the red, green and blue
    /// sliders. The Character being changed is in currentFace.
    /// </summary>
    class FaceDesigner
    {
        /// <summary>
        /// Number of variants per part category. Initialise sizes every part array with it, and
        /// Update caps each index at numParts - 1. Each faceparts folder must therefore hold assets
        /// named 0 to numParts - 1, because ContentManager.Load throws for an asset it cannot find.
        /// </summary>
        public static int numParts = 21;

        /// <summary>
        /// Set by LoadFace: true when it had to generate a random face, false when it kept the
        /// Character as constructed.
        /// </summary>
        public bool firstFace;

        /// <summary>
        /// Button prompts drawn with the editor; the constructor adds three and LoadFace may add a
        /// fourth.
        /// </summary>
        public Tip tip;

        /// <summary>
        /// Both are loaded from the game's main content in the constructor. bg backs every carousel
        /// cell and the slider panel, and arrow is rotated to mark each direction shown.
        /// </summary>
        public static Texture2D arrow, bg;
        /// <summary>
        /// Selected row, kept in 0 to 9 by Update; values above 6 select colour[select - 7].
        /// </summary>
        public int select;
        /// <summary>
        /// Edge trigger for the left stick. A step happens only while this is true, and any push
        /// past 0.5 clears it. It is set again only when the stick returns exactly to (0, 0), so
        /// holding the stick gives one step per push.
        /// </summary>
        bool stickReset;
        /// <summary>
        /// Slide offsets in pixels. Update sets them to 300 or -300 after a step, matching the 300
        /// px spacing of carousel cells and rows. Draw moves each 50 toward zero, so a slide lasts
        /// six Draw calls.
        /// </summary>
        float horizMove, vertMove;
        /// <summary>
        /// Passed to Character.MakeFace; assigned in the constructor.
        /// </summary>
        public static GraphicsDevice gd;

        int offset;

        /// <summary>
        /// Part textures, one array per category, indexed by the part numbers stored in Character.
        /// The initialisers create empty arrays so the statics exist before Initialise replaces
        /// them with numParts entries.
        /// </summary>
        public static FacePart[] faces = new FacePart[0];
        /// <summary>
        /// mouths2 holds the textures from the mouthsOpen folder, paired index for index with
        /// mouths. Here it is sized from mouths.Length, which is 0 because mouths is initialised
        /// first in the same declaration.
        /// </summary>
        public static FacePart[] mouths = new FacePart[0], mouths2 = new FacePart[mouths.Length];
        public static FacePart[] noses = new FacePart[0];
        /// <summary>
        /// eyes2 holds the textures from the eyesClosed folder, paired index for index with eyes.
        /// </summary>
        public static FacePart[] eyes = new FacePart[0], eyes2 = new FacePart[eyes.Length];
        public static FacePart[] ears = new FacePart[0];
        public static FacePart[] hats = new FacePart[0];
        public static FacePart[] extras = new FacePart[0];

        /// <summary>
        /// The face being edited. It stays null until LoadFace runs, and Update, Draw, reset and
        /// CreateRandomFace all dereference it.
        /// </summary>
        public Character currentFace;

        /// <summary>
        /// Red, green and blue sliders, each ranging from 0 to 255; together their values make up
        /// currentFace.col.
        /// </summary>
        public Slider[] colour;

        /// <summary>
        /// Countdowns that advance once per Draw and pick the open or closed eye frame and the
        /// mouth frame.
        /// </summary>
        float eyeTimer, mouthTimer;

        /// <summary>
        /// Static so that Initialise can reach it; the constructor must assign it before calling
        /// Initialise.
        /// </summary>
        public static ContentManager content;

        /// <summary>
        /// Reallocates every part array at numParts entries and fills each slot by loading
        /// faceparts/&lt;category&gt;/&lt;index&gt; for index 0 to numParts - 1. Mouths and eyes
        /// load two textures per index so that Draw can switch frames. Because the arrays are
        /// static, each call replaces them for every FaceDesigner.
        /// </summary>
        public void Initialise()
        {
            faces = new FacePart[numParts];

            mouths = new FacePart[numParts];
            // Reallocated after mouths so that both arrays keep the same length and mouths2[i]
            // exists for every mouths[i].
            mouths2 = new FacePart[mouths.Length];

            noses = new FacePart[numParts];
            
            eyes = new FacePart[numParts];
            eyes2 = new FacePart[eyes.Length];

            ears = new FacePart[numParts];

            hats = new FacePart[numParts];

            extras = new FacePart[numParts];

            for (int i = 0; i < faces.Length; i++)
            {               
                // Asset names are the bare index: with numParts at 21 this loads faceparts\faces\0
                // up to faceparts\faces\20.
                faces[i] = new FacePart(content.Load<Texture2D>("faceparts\\faces\\" + i));     
            }

            for (int i = 0; i < mouths.Length; i++)
            {
                mouths[i] = new FacePart(content.Load<Texture2D>("faceparts\\mouths\\" + i));

                // Each mouth index needs a matching entry in mouthsOpen, or the load throws
                // partway through the loop.
                mouths2[i] = new FacePart(content.Load<Texture2D>("faceparts\\mouthsOpen\\" + i));
            }

            for (int i = 0; i < noses.Length; i++)
            {
                noses[i] = new FacePart(content.Load<Texture2D>("faceparts\\noses\\" + i));
            }

            for (int i = 0; i < eyes.Length; i++)
            {
                eyes[i] = new FacePart(content.Load<Texture2D>("faceparts\\eyes\\" + i));

                // Each eye index needs a matching entry in eyesClosed, for the same reason.
                eyes2[i] = new FacePart(content.Load<Texture2D>("faceparts\\eyesClosed\\" + i));
            }

            for (int i = 0; i < ears.Length; i++)
            {
                ears[i] = new FacePart(content.Load<Texture2D>("faceparts\\ears\\" + i));
            }

            for (int i = 0; i < hats.Length; i++)
            {
                hats[i] = new FacePart(content.Load<Texture2D>("faceparts\\hats\\" + i));
            }

            for (int i = 0; i < extras.Length; i++)
            {
                extras[i] = new FacePart(content.Load<Texture2D>("faceparts\\extras\\" + i));
            }
        }

        /// <summary>
        /// Builds the editor for game g. It sets up the separate content manager, loads all part
        /// textures, then the arrow and background textures, and creates three colour sliders and
        /// the base button tips. currentFace is still null afterwards, so LoadFace has to be called
        /// before Update or Draw.
        /// </summary>
        public FaceDesigner(Game1 g, int setting)
        {
            content = new ContentManager(g.Content.ServiceProvider, g.Content.RootDirectory); // main content causes some problems when leaving face-designer

            // Must follow the assignment to content above, since Initialise loads through that
            // static field.
            Initialise();
            gd = g.GraphicsDevice;            

            // These two come from the game's own content manager, not the separate one used for
            // parts.
            arrow = g.Content.Load<Texture2D>("arrow");
            bg = g.Content.Load<Texture2D>("menBg");

            // Each slider starts at its own default; LoadFace later moves all three to the face's
            // colour with SetOffset.
            colour = new Slider[3];
            colour[0] = new Slider(0, 255);
            colour[0].col = Color.Red;
            colour[1] = new Slider(0, 255);
            colour[1].col = Color.Green;
            colour[2] = new Slider(0, 255);            
            colour[2].col = Color.Blue;

            tip = new Tip(new Vector2(0, 1));
            tip.AddButton("LS", "Choose");
            tip.AddButton("RS", "Move");
            tip.AddButton("A", "Save");
        }

        /// <summary>
        /// Creates a fresh Character and branches on its face index. A negative index leads to a
        /// random face; otherwise the Character is kept as constructed. Both paths build the face
        /// texture and push the colour channels into the sliders, so the sliders and
        /// currentFace.col agree before editing starts. The return value is the inverse of
        /// firstFace: false after a random face, true otherwise.
        /// </summary>
        public bool LoadFace()
        { // load true for not first time
            currentFace = new Character();
            if (currentFace.face < 0)
            {
                // currentFace must already be assigned here, because CreateRandomFace copies its
                // eyesClosed flag. The 5 is passed on as the max argument of the random Character
                // constructor.
                currentFace = CreateRandomFace(Game1.rnd, 5);
                
                currentFace.t = currentFace.MakeFace(gd);
                colour[0].SetOffset(currentFace.col.R);
                colour[1].SetOffset(currentFace.col.G);
                colour[2].SetOffset(currentFace.col.B);
                firstFace = true;
                return false;
            }
            else
            {
                // The length check stops repeated LoadFace calls from adding Cancel again. The
                // constructor leaves three buttons, so after one addition the count is 4 and the
                // condition fails. Guide.IsTrialMode is true in trial mode, and then no Cancel
                // prompt is added.
                if (!Guide.IsTrialMode && tip.buttons.Length < 4)
                    tip.AddButton("B", "Cancel");
                currentFace.t = currentFace.MakeFace(gd);
                colour[0].SetOffset(currentFace.col.R);
                colour[1].SetOffset(currentFace.col.G);
                colour[2].SetOffset(currentFace.col.B);
                firstFace = false;
                return true;
            }
        }

        /// <summary>
        /// Builds a Character through its random constructor with gd, rnd and max, then carries
        /// over eyesClosed from currentFace, which must therefore not be null.
        /// </summary>
        public Character CreateRandomFace(Random rnd, int max)
        {
            Character c = new Character(gd, rnd, max);
            c.eyesClosed = currentFace.eyesClosed;
            return c;
        }

        /// <summary>
        /// Applies one frame of input. Slider editing and right-stick nudging run on every frame,
        /// while left-stick steps between variants and rows fire only on a fresh push guarded by
        /// stickReset. numUnlocked is the highest part index that may be chosen, and a step to the
        /// right past it is undone.
        /// </summary>
        public void Update(Input input, int numUnlocked)
        {
            // Rows 7 to 9 map to colour[0] to colour[2]. The selected slider reads lStick.X on
            // every frame. The move sound and the colour change happen only when the rebuilt
            // colour differs from the current one, so an idle stick stays silent.
            if (select > 6)
            {
                colour[select - 7].Update(input.lStick.X);
                Color col = new Color((byte)colour[0].GetValue(), (byte)colour[1].GetValue(), (byte)colour[2].GetValue());
                if (col != currentFace.col)
                {
                    Game1.audio.menuMove.Play(Game1.audio.soundVolume, 0, 0);
                    currentFace.col = col;
                }
            }

            // The right stick shifts the selected part's offset in face-texture units, and Draw
            // multiplies that offset by the preview scale. Each moved axis is clamped to -50..50.
            // Row 0 and the slider rows have no offset.
            if (input.rStick != Vector2.Zero)
             {
                 if (select == 1) // MOUTH
                 {
                     // The mouth moves four times faster than the other parts. Example: a full
                     // push of (1, 0) adds 4 per frame, so from 0 the mouth reaches the clamp at
                     // 50 on the 13th frame (48 becomes 52, then 50).
                     currentFace.mouthPos += input.rStick * 4;
                    if (currentFace.mouthPos.X > 50)
                        currentFace.mouthPos.X = 50;
                    if (currentFace.mouthPos.X < -50)
                        currentFace.mouthPos.X = -50;
                    if (currentFace.mouthPos.Y > 50)
                        currentFace.mouthPos.Y = 50;
                    if (currentFace.mouthPos.Y < -50)
                        currentFace.mouthPos.Y = -50;
                 }
                 else if (select == 2)
                 {
                     // The nose and the other parts move 1 unit per frame at full deflection.
                     currentFace.nosePos += input.rStick;
                    if (currentFace.nosePos.X > 50)
                        currentFace.nosePos.X = 50;
                    if (currentFace.nosePos.X < -50)
                        currentFace.nosePos.X = -50;
                    if (currentFace.nosePos.Y > 50)
                        currentFace.nosePos.Y = 50;
                    if (currentFace.nosePos.Y < -50)
                        currentFace.nosePos.Y = -50;
                 }
                 else if (select == 3)
                 {
                     currentFace.eyesPos += input.rStick;
                    if (currentFace.eyesPos.Y > 50)
                        currentFace.eyesPos.Y = 50;
                    if (currentFace.eyesPos.Y < -50)
                        currentFace.eyesPos.Y = -50;
                    if (currentFace.eyesPos.X > 50)
                        currentFace.eyesPos.X = 50;
                    if (currentFace.eyesPos.X < -50)
                        currentFace.eyesPos.X = -50;                        
                 }
                 else if (select == 4)
                 {
                     // Ears move only vertically; their X offset is left as it is.
                     currentFace.earsPos.Y += input.rStick.Y;
                    if (currentFace.earsPos.Y > 50)
                        currentFace.earsPos.Y = 50;
                    if (currentFace.earsPos.Y < -50)
                        currentFace.earsPos.Y = -50;
                 }
                 else if (select == 5)
                 {
                     currentFace.hatPos += input.rStick;
                    if (currentFace.hatPos.X > 50)
                        currentFace.hatPos.X = 50;
                    if (currentFace.hatPos.X < -50)
                        currentFace.hatPos.X = -50;
                    if (currentFace.hatPos.Y > 50)
                        currentFace.hatPos.Y = 50;
                    if (currentFace.hatPos.Y < -50)
                        currentFace.hatPos.Y = -50;
                 }
                  else if (select == 6)
                 {
                     currentFace.extraPos += input.rStick;
                    if (currentFace.extraPos.X > 50)
                        currentFace.extraPos.X = 50;
                    if (currentFace.extraPos.X < -50)
                        currentFace.extraPos.X = -50;
                    if (currentFace.extraPos.Y > 50)
                        currentFace.extraPos.Y = 50;
                    if (currentFace.extraPos.Y < -50)
                        currentFace.extraPos.Y = -50;
                 }
             }
             // All left-stick stepping is gated here. sound ends as 1 for a move (menuMove), -1
             // for a refused move (menuBack) and 0 for neither. A later branch in the same frame
             // overwrites an earlier value, and at most one sound plays.
             if (stickReset)
             {
                 int sound = 0;

                // Stepping right increments the index if it is below numParts - 1, then undoes the
                // step if it passed numUnlocked. Example with numUnlocked 3: index 3 becomes 4, 4
                // > 3, so it goes back to 3, horizMove is cleared and the refusal sound plays.
                // horizMove 300 draws the carousel one cell back so that Draw can slide it into
                // place.
                if (input.lStick.X > 0.5)
                {
                    if (select == 0)
                    {
                        if (currentFace.face < numParts - 1)
                         { 
                            currentFace.face += 1;
                            horizMove = 300;
                            sound = 1;
                        }
                        else
                            sound = -1;

                        // This runs even when the increment was refused, and sets sound to -1 as
                        // well; the index is never left above numUnlocked by this branch.
                        if (currentFace.face > numUnlocked)
                        {
                            sound = -1;
                            currentFace.face -= 1;
                            horizMove = 0;
                        }
                    }
                    else if (select == 1)
                    {
                        if (currentFace.mouth < numParts - 1)
                        {
                            currentFace.mouth += 1;
                            horizMove = 300;
                            sound = 1;
                        }
                        else
                            sound = -1;
                        if (currentFace.mouth > numUnlocked)
                        {
                            sound = -1;

                            currentFace.mouth -= 1;
                            horizMove = 0;
                        }
                    }
                    else if (select == 2)
                    {
                        if (currentFace.nose < numParts - 1)
                        {
                            currentFace.nose += 1;
                            horizMove = 300;
                            sound = 1;
                        }
                        else
                            sound = -1;
                        if (currentFace.nose > numUnlocked)
                        {
                            sound = -1;

                            currentFace.nose -= 1;
                            horizMove = 0;
                        }
                    }
                    else if (select == 3)
                    {
                        if (currentFace.eyes < numParts - 1)
                        {
                            currentFace.eyes += 1;
                            horizMove = 300;
                            sound = 1;
                        }
                        else
                            sound = -1;
                        if (currentFace.eyes > numUnlocked)
                        {
                            sound = -1;

                            currentFace.eyes -= 1;
                            horizMove = 0;
                        }
                    }
                    else if (select == 4)
                    {
                        if (currentFace.ears < numParts - 1)
                        {
                            currentFace.ears += 1;
                            horizMove = 300;
                            sound = 1;
                        }
                        else
                            sound = -1;
                        if (currentFace.ears > numUnlocked)
                        {
                            sound = -1;
                            currentFace.ears -= 1;
                            horizMove = 0;
                        }
                    }
                    else if (select == 5)
                    {
                        if (currentFace.hat < numParts - 1)
                        {
                            currentFace.hat += 1;
                            horizMove = 300;
                            sound = 1;
                        }
                        else
                            sound = -1;
                        if (currentFace.hat > numUnlocked)
                        {
                            sound = -1;
                            currentFace.hat -= 1;
                            horizMove = 0;
                        }
                    }
                    else if (select == 6)
                    {
                        if (currentFace.extra < numParts - 1)
                        {
                            currentFace.extra += 1;
                            horizMove = 300;
                            sound = 1;
                        }
                        else
                            sound = -1;
                        if (currentFace.extra > numUnlocked)
                        {
                            sound = -1;
                            currentFace.extra -= 1;
                            horizMove = 0;
                        }
                    }
                     // Cleared even when no row branch matched, for example on a slider row, so a
                     // held stick never repeats a step.
                     stickReset = false;
                }
                else if (input.lStick.X < -0.5) 
                {
                    if (select == 0)
                    {
                        if (currentFace.face > 0)
                        {
                            currentFace.face -= 1;
                            horizMove = -300;
                            sound = 1;
                        }
                        else
                            sound = -1;
                    }
                    else if (select == 1)
                    {
                        if (currentFace.mouth > 0)
                        {
                            currentFace.mouth -= 1;
                            horizMove = -300;
                            sound = 1;
                        }
                        else
                            sound = -1;
                    }
                    else if (select == 2)
                    {
                        if (currentFace.nose > 0)
                        {
                            currentFace.nose -= 1;
                            horizMove = -300;
                            sound = 1;
                        }
                        else
                            sound = -1;
                    }
                    else if (select == 3)
                    {
                        if (currentFace.eyes > 0)
                        {
                            currentFace.eyes -= 1;
                            horizMove = -300;
                            sound = 1;
                        }
                        else
                            sound = -1;
                    }
                    else if (select == 4)
                    {
                        if (currentFace.ears > 0)
                        {
                            currentFace.ears -= 1;
                            horizMove = -300;
                            sound = 1;
                        }
                        else
                            sound = -1;
                    }
                    else if (select == 5)
                    {
                        if (currentFace.hat > 0)
                        {
                            currentFace.hat -= 1;
                            horizMove = -300;
                            sound = 1;
                        }
                        else
                            sound = -1;
                    }
                    else if (select == 6)
                    {
                        if (currentFace.extra > 0)
                        {
                            currentFace.extra -= 1;
                            horizMove = -300;
                            sound = 1;
                        }
                        else
                            sound = -1;
                    }
                    stickReset = false;
                }

                // Row changes are checked separately from the horizontal steps, so a diagonal push
                // can change both the index and the row in one frame. vertMove is set only when
                // the new row is a part row, because the slider rows are drawn at a fixed place.
                // Example going from row 2 to 3: row 3 is now placed at (3 - 3) * 300 = 0, and
                // vertMove 300 puts it back at 300 for the first frame of the slide.
                if (input.lStick.Y > 0.5)
                {
                    if (select < 9)
                    {
                        select++;
                        if (select < 7)
                            vertMove = 300;
                        sound = 1;
                    }
                    else
                        sound = -1;
                    stickReset = false;
                }
                // Mirrors the increment, stopping at row 0; moving from row 7 down to row 6 sets
                // vertMove to -300.
                if (input.lStick.Y < -0.5)
                {
                    if (select > 0)
                    {
                        select--;
                        if (select < 7)
                            vertMove = -300;
                        sound = 1;
                    }
                    else
                        sound = -1;
                    stickReset = false;
                }

                if (sound == 1)
                    Game1.audio.menuMove.Play(Game1.audio.soundVolume, 0, 0);
                if (sound == -1)
                    Game1.audio.menuBack.Play(Game1.audio.soundVolume, 0, 0);
             }
             // Only an exactly centred stick re-arms stepping; a stick resting slightly off centre
             // keeps stickReset false.
             if (input.lStick.X == 0 && input.lStick.Y == 0)
                stickReset = true;
        }

        /// <summary>
        /// Returns the cursor to row 0 and calls FromFile on the current face, so currentFace must
        /// already exist.
        /// </summary>
        public void reset()
        {
            select = 0;
            currentFace.FromFile(); 
        }

        /// <summary>
        /// Stores the result of currentFace.MakeFace(gd) in currentFace.t, as LoadFace does, and
        /// needs gd from the constructor.
        /// </summary>
        public void MakeFace()
        {
            currentFace.t = currentFace.MakeFace(gd);
        }

        /// <summary>
        /// Queues the whole editor on r for one frame: the enlarged preview, the carousels while a
        /// part row is selected, the slider panel, the direction arrows and the tips. It also
        /// advances the blink and mouth timers and eases horizMove and vertMove toward zero, so
        /// both animations run at the Draw rate. The second AddTex argument is 10 for the preview
        /// and arrows, 5 for carousel parts and 0 for backgrounds.
        /// </summary>
        public void Draw(Render3D r, int numUnlocked)
        {
             // Eye cycle: eyeTimer jumps to 60 once it falls below -6, so values 60 down to 1 show
             // open eyes and 0 down to -6 show eyes2, giving 60 open frames then 7 closed. Mouth
             // cycle: mouthTimer resets to 40 below -40, so the 41 values from 40 to 0 use mouths2
             // and the 40 values from -1 to -40 use mouths.
             eyeTimer -= 1;
             mouthTimer -= 1;
             if (eyeTimer < -6)
                 eyeTimer = 60;
             if (mouthTimer < -40)
                 mouthTimer = 40;

             // This scale makes the face texture 400 px tall, for example 0.5 for an 800 px face,
             // where a part offset of 50 moves that part 25 px on screen. actScale keeps the full
             // value because scale is halved later for the side carousel cells.
             float scale = 400f / faces[0].tex.Height, actScale = scale;
             // During a slide of the selected row, its enlarged part is left out and the carousel
             // draws the centre cell instead; once horizMove is 0 the preview part returns. Every
             // part uses the current face texture's centre as origin. Face, nose and ears take
             // currentFace.col, and the other parts are drawn in white.
             if (select != 0 || horizMove == 0)
                r.AddTex(faces[currentFace.face].tex, 10, new Vector2(Game1.scrW / 2, Game1.scrH / 2), scale, currentFace.col, 1, 0, new Vector2(faces[currentFace.face].tex.Width / 2, faces[currentFace.face].tex.Height / 2));
             if (select != 1 || horizMove == 0)
             {
                 if (mouthTimer < 0)
                     r.AddTex(mouths[currentFace.mouth].tex, 10, new Vector2(Game1.scrW / 2, Game1.scrH / 2) + currentFace.mouthPos * scale, scale, Color.White, 1, 0, new Vector2(faces[currentFace.face].tex.Width / 2, faces[currentFace.face].tex.Height / 2));
                 else
                     r.AddTex(mouths2[currentFace.mouth].tex, 10, new Vector2(Game1.scrW / 2, Game1.scrH / 2) + currentFace.mouthPos * scale, scale, Color.White, 1, 0, new Vector2(faces[currentFace.face].tex.Width / 2, faces[currentFace.face].tex.Height / 2));
             }
             if (select != 2 || horizMove == 0)
                 r.AddTex(noses[currentFace.nose].tex, 10, new Vector2(Game1.scrW / 2, Game1.scrH / 2) + currentFace.nosePos * scale, scale, currentFace.col, 1, 0, new Vector2(faces[currentFace.face].tex.Width / 2, faces[currentFace.face].tex.Height / 2));             
             if (select != 3 || horizMove == 0)
             {
                 if (eyeTimer > 0)
                     r.AddTex(eyes[currentFace.eyes].tex, 10, new Vector2(Game1.scrW / 2, Game1.scrH / 2) + currentFace.eyesPos * scale, scale, Color.White, 1, 0, new Vector2(faces[currentFace.face].tex.Width / 2, faces[currentFace.face].tex.Height / 2));
                 else
                     r.AddTex(eyes2[currentFace.eyes].tex, 10, new Vector2(Game1.scrW / 2, Game1.scrH / 2) + currentFace.eyesPos * scale, scale, Color.White, 1, 0, new Vector2(faces[currentFace.face].tex.Width / 2, faces[currentFace.face].tex.Height / 2));
             }
             if (select != 4 || horizMove == 0)
                r.AddTex(ears[currentFace.ears].tex, 10, new Vector2(Game1.scrW / 2, Game1.scrH / 2) + currentFace.earsPos * scale, scale, currentFace.col, 1, 0, new Vector2(faces[currentFace.face].tex.Width / 2, faces[currentFace.face].tex.Height / 2));
             if (select != 5 || horizMove == 0)
                r.AddTex(hats[currentFace.hat].tex, 10, new Vector2(Game1.scrW / 2, Game1.scrH / 2) + currentFace.hatPos * scale, scale, Color.White, 1, 0, new Vector2(faces[currentFace.face].tex.Width / 2, faces[currentFace.face].tex.Height / 2));
             if (select != 6 || horizMove == 0)
                r.AddTex(extras[currentFace.extra].tex, 10, new Vector2(Game1.scrW / 2, Game1.scrH / 2) + currentFace.extraPos * scale, scale, Color.White, 1, 0, new Vector2(faces[currentFace.face].tex.Width / 2, faces[currentFace.face].tex.Height / 2));            

             // Carousels exist only for part rows. Row j shows indices current - 2 to current + 2
             // in 300 px steps, and rows sit 300 px apart relative to the selected row. horizMove
             // shifts only the selected row, while vertMove shifts all rows. Cells outside the
             // array are skipped, and indices above numUnlocked show the locked texture instead of
             // the part.
             if (select < 7)
             {
                // Side cells use half scale. The float after the colour falls from 0.75 at the
                // centre to 0.5 and 0.25 further out. The selected row's cell background gets
                // white and 1, and other rows get grey and half that value.
                for (int i = -2; i <= 2; i++)
                {
                    if (i != 0)
                        scale = actScale / 2;
                    else
                        scale = actScale;
                    int j = 0;
                    // Skips the centre cell of the selected row while it is at rest, because the
                    // preview already shows that part enlarged.
                    if (i != 0 || horizMove != 0 || select != j)
                    {
                        int face = currentFace.face + i;
                        if (face >= 0 && face < faces.Length)
                        {
                            Vector2 pos = new Vector2(Game1.scrW / 2, Game1.scrH / 2);
                            pos.X += 300 * i;
                            pos.Y += (j - select) * 300;
                            if (select == j)
                                pos.X += horizMove;
                            pos.Y += vertMove;
                            float colour = 0.75f;
                            if (Math.Abs(i) == 1)
                                colour = 0.5f;
                            else if (Math.Abs(i) == 2)
                                colour = 0.25f;

                            if (select == j)                            
                                r.AddTex(bg, 0, pos, actScale * 0.9f, Color.White, 1f, 0, new Vector2(bg.Width / 2, bg.Height / 2));
                            else
                                r.AddTex(bg, 0, pos, actScale * 0.9f, Color.Gray, colour / 2, 0, new Vector2(bg.Width / 2, bg.Height / 2));
                            // Locked cells draw the locked texture at the background's size and
                            // origin instead of the part.
                            if (face > numUnlocked)
                                r.AddTex(ObjectHandler.locked, 0, pos, actScale * 0.9f, Color.White, 1, 0, new Vector2(bg.Width / 2, bg.Height / 2));
                            else
                                r.AddTex(faces[face].tex, 5, pos, scale, currentFace.col, colour, 0, new Vector2(faces[currentFace.face].tex.Width / 2, faces[currentFace.face].tex.Height / 2));
                            
                        }
                    }
                }
                // Row 1, the mouths, uses the same layout; its frame choice follows mouthTimer as
                // in the preview.
                for (int i = -2; i <= 2; i++)
                {
                    int j = 1;
                    if (i != 0 || horizMove != 0 || select != j)
                    {
                        int mouth = currentFace.mouth + i;
                        if (mouth >= 0 && mouth < mouths.Length)
                        {
                            Vector2 pos = new Vector2(Game1.scrW / 2, Game1.scrH / 2);
                            pos.X += 300 * i;
                            pos.Y += (j - select) * 300;
                            if (select == j)
                                pos.X += horizMove;
                            pos.Y += vertMove;
                            float colour = 0.75f;
                            if (Math.Abs(i) == 1)
                                colour = 0.5f;
                            else if (Math.Abs(i) == 2)
                                colour = 0.25f;

                            if (select == j)
                                r.AddTex(bg, 0, pos, actScale * 0.9f, Color.White, 1f, 0, new Vector2(bg.Width / 2, bg.Height / 2));
                            else
                                r.AddTex(bg, 0, pos, actScale * 0.9f, Color.Gray, colour / 2, 0, new Vector2(bg.Width / 2, bg.Height / 2));

                            if (mouth > numUnlocked)
                                r.AddTex(ObjectHandler.locked, 0, pos, actScale * 0.9f, Color.White, 1, 0, new Vector2(bg.Width / 2, bg.Height / 2));
                            else if (mouthTimer < 0)
                                r.AddTex(mouths[mouth].tex, 5, pos, scale, Color.White, colour, 0, new Vector2(faces[currentFace.mouth].tex.Width / 2, faces[currentFace.mouth].tex.Height / 2));
                            else
                                r.AddTex(mouths2[mouth].tex, 5, pos, scale, Color.White, colour, 0, new Vector2(faces[currentFace.mouth].tex.Width / 2, faces[currentFace.mouth].tex.Height / 2));
                        }
                    }
                }
                // Row 2, the noses, bounded by numParts, which is also the length of noses after
                // Initialise.
                for (int i = -2; i <= 2; i++)
                {
                    int j = 2;
                    if (i != 0 || horizMove != 0 || select != j)
                    {
                        int nose = currentFace.nose + i;
                        if (nose >= 0 && nose < numParts)
                        {
                            Vector2 pos = new Vector2(Game1.scrW / 2, Game1.scrH / 2);
                            pos.X += 300 * i;
                            pos.Y += (j - select) * 300;
                            if (select == j)
                                pos.X += horizMove;
                            pos.Y += vertMove;
                            float colour = 0.75f;
                            if (Math.Abs(i) == 1)
                                colour = 0.5f;
                            else if (Math.Abs(i) == 2)
                                colour = 0.25f;

                            if (select == j)
                                r.AddTex(bg, 0, pos, actScale * 0.9f, Color.White, 1f, 0, new Vector2(bg.Width / 2, bg.Height / 2));
                            else
                                r.AddTex(bg, 0, pos, actScale * 0.9f, Color.Gray, colour / 2, 0, new Vector2(bg.Width / 2, bg.Height / 2));

                            if (nose > numUnlocked)
                                r.AddTex(ObjectHandler.locked, 0, pos, actScale * 0.9f, Color.White, 1, 0, new Vector2(bg.Width / 2, bg.Height / 2));
                            else
                                r.AddTex(noses[nose].tex, 5, pos, scale, Color.White, colour, 0, new Vector2(faces[currentFace.nose].tex.Width / 2, faces[currentFace.nose].tex.Height / 2));
                        }
                    }
                }
                // Row 3, the eyes, which switch between open and closed frames with eyeTimer. The
                // local eyes hides the static array, hence the FaceDesigner.eyes qualifier.
                for (int i = -2; i <= 2; i++)
                {
                    int j = 3;
                    if (i != 0 || horizMove != 0 || select != j)
                    {
                        int eyes = currentFace.eyes + i;
                        if (eyes >= 0 && eyes < FaceDesigner.eyes.Length)
                        {
                            Vector2 pos = new Vector2(Game1.scrW / 2, Game1.scrH / 2);
                            pos.X += 300 * i; 
                            pos.Y += (j - select) * 300;
                            if (select == j)
                                pos.X += horizMove;
                            pos.Y += vertMove;
                            float colour = 0.75f;
                            if (Math.Abs(i) == 1)
                                colour = 0.5f;
                            else if (Math.Abs(i) == 2)
                                colour = 0.25f;

                            if (select == j)
                                r.AddTex(bg, 0, pos, actScale * 0.9f, Color.White, 1f, 0, new Vector2(bg.Width / 2, bg.Height / 2));
                            else
                                r.AddTex(bg, 0, pos, actScale * 0.9f, Color.Gray, colour / 2, 0, new Vector2(bg.Width / 2, bg.Height / 2));

                            if (eyes > numUnlocked)
                                r.AddTex(ObjectHandler.locked, 0, pos, actScale * 0.9f, Color.White, 1, 0, new Vector2(bg.Width / 2, bg.Height / 2));
                            else if (eyeTimer > 0)
                                r.AddTex(FaceDesigner.eyes[eyes].tex, 5, pos, scale, Color.White, colour, 0, new Vector2(faces[currentFace.eyes].tex.Width / 2, faces[currentFace.eyes].tex.Height / 2));
                            else
                                r.AddTex(eyes2[eyes].tex, 5, pos, scale, Color.White, colour, 0, new Vector2(faces[currentFace.eyes].tex.Width / 2, faces[currentFace.eyes].tex.Height / 2));
                        }
                    }
                }
                // Row 4, the ears; the local ears hides the static array, so it is reached as
                // FaceDesigner.ears.
                for (int i = -2; i <= 2; i++)
                {
                    int j = 4;
                    if (i != 0 || horizMove != 0 || select != j)
                    {
                        int ears = currentFace.ears + i;
                        if (ears >= 0 && ears < FaceDesigner.ears.Length)
                        {
                            Vector2 pos = new Vector2(Game1.scrW / 2, Game1.scrH / 2);
                            pos.X += 300 * i;
                            pos.Y += (j - select) * 300;
                            if (select == j)
                                pos.X += horizMove;
                            pos.Y += vertMove;
                            float colour = 0.75f;
                            if (Math.Abs(i) == 1)
                                colour = 0.5f;
                            else if (Math.Abs(i) == 2)
                                colour = 0.25f;

                            if (select == j)
                                r.AddTex(bg, 0, pos, actScale * 0.9f, Color.White, 1f, 0, new Vector2(bg.Width / 2, bg.Height / 2));
                            else
                                r.AddTex(bg, 0, pos, actScale * 0.9f, Color.Gray, colour / 2, 0, new Vector2(bg.Width / 2, bg.Height / 2));

                            if (ears > numUnlocked)
                                r.AddTex(ObjectHandler.locked, 0, pos, actScale * 0.9f, Color.White, 1, 0, new Vector2(bg.Width / 2, bg.Height / 2));
                            else
                                r.AddTex(FaceDesigner.ears[ears].tex, 5, pos, scale, Color.White, colour, 0, new Vector2(faces[currentFace.ears].tex.Width / 2, faces[currentFace.ears].tex.Height / 2));
                        }
                    }
                }
                // Row 5, the hats.
                for (int i = -2; i <= 2; i++)
                {
                    int j = 5;
                    if (i != 0 || horizMove != 0 || select != j)
                    {
                        int hat = currentFace.hat + i;
                        if (hat >= 0 && hat < FaceDesigner.hats.Length)
                        {
                            Vector2 pos = new Vector2(Game1.scrW / 2, Game1.scrH / 2);
                            pos.X += 300 * i;
                            pos.Y += (j - select) * 300;
                            if (select == j)
                                pos.X += horizMove;
                            pos.Y += vertMove;
                            float colour = 0.75f;
                            if (Math.Abs(i) == 1)
                                colour = 0.5f;
                            else if (Math.Abs(i) == 2)
                                colour = 0.25f;

                            if (select == j)
                                r.AddTex(bg, 0, pos, actScale * 0.9f, Color.White, 1f, 0, new Vector2(bg.Width / 2, bg.Height / 2));
                            else
                                r.AddTex(bg, 0, pos, actScale * 0.9f, Color.Gray, colour / 2, 0, new Vector2(bg.Width / 2, bg.Height / 2));

                            if (hat > numUnlocked)
                                r.AddTex(ObjectHandler.locked, 0, pos, actScale * 0.9f, Color.White, 1, 0, new Vector2(bg.Width / 2, bg.Height / 2));
                            else
                                r.AddTex(FaceDesigner.hats[hat].tex, 5, pos, scale, Color.White, colour, 0, new Vector2(faces[currentFace.hat].tex.Width / 2, faces[currentFace.hat].tex.Height / 2));
                        }
                    }
                }
                // Row 6, the extras.
                for (int i = -2; i <= 2; i++)
                {
                    int j = 6;
                    if (i != 0 || horizMove != 0 || select != j)
                    {
                        int extra = currentFace.extra + i;
                        if (extra >= 0 && extra < FaceDesigner.extras.Length)
                        {
                            Vector2 pos = new Vector2(Game1.scrW / 2, Game1.scrH / 2);
                            pos.X += 300 * i;
                            pos.Y += (j - select) * 300;
                            if (select == j)
                                pos.X += horizMove;
                            pos.Y += vertMove;
                            float colour = 0.75f;
                            if (Math.Abs(i) == 1)
                                colour = 0.5f;
                            else if (Math.Abs(i) == 2)
                                colour = 0.25f;

                            if (select == j)
                                r.AddTex(bg, 0, pos, actScale * 0.9f, Color.White, 1f, 0, new Vector2(bg.Width / 2, bg.Height / 2));
                            else
                                r.AddTex(bg, 0, pos, actScale * 0.9f, Color.Gray, colour / 2, 0, new Vector2(bg.Width / 2, bg.Height / 2));

                            if (extra > numUnlocked)
                                r.AddTex(ObjectHandler.locked, 0, pos, actScale * 0.9f, Color.White, 1, 0, new Vector2(bg.Width / 2, bg.Height / 2));
                            else
                                r.AddTex(FaceDesigner.extras[extra].tex, 5, pos, scale, Color.White, colour, 0, new Vector2(faces[currentFace.extra].tex.Width / 2, faces[currentFace.extra].tex.Height / 2));
                        }
                    }
                }
             }

             // While a part row is selected, the slider panel sits one row below row 6 and scrolls
             // with select: for select 6 it is at scrH / 2 + 300, and for select 2 at scrH / 2 +
             // 1500. On slider rows it is fixed at scrH / 2 + 150.
             float offset = 0;
             if (select < 7)
                 offset = Game1.scrH / 2 + (7 - select) * 300;
             else
                 offset = Game1.scrH / 2 + 150;
             // The panel backdrop gets grey and 0.5 while a part row is selected, and white and 1
             // on a slider row. Its width is 1.2 times the width of the first slider.
             if (select < 7)
                r.AddTex(bg, 0, new Vector2(Game1.scrW / 2, offset + 50), new Vector2(colour[0].width * 1.2f / bg.Width, 200f / bg.Width), Color.Gray, 0.5f, 0, new Vector2(bg.Width / 2, bg.Height / 2));
             else
                r.AddTex(bg, 0, new Vector2(Game1.scrW / 2, offset + 50), new Vector2(colour[0].width * 1.2f / bg.Width, 200f / bg.Width), Color.White, 1f, 0, new Vector2(bg.Width / 2, bg.Height / 2));
             // Each slider sits 50 px below the previous one, and only the slider chosen by select
             // - 7 gets true as its last Draw argument.
             for (int i = 0; i < 3; i++)
             {
                 colour[i].pos.Y = offset + i * 50;
                 if (select == i + 7)
                     colour[i].Draw(r, Game1.sliderTex, Game1.pointerTex, true);
                 else
                     colour[i].Draw(r, Game1.sliderTex, Game1.pointerTex, false);
             }
             
             // Height of the side arrows per row: 50 px below the centre for row 1, 50 above for
             // rows 3 and 4, 100 above for row 5, and the centre for the others.
             int arrowY;
             if (select == 1)
                 arrowY = Game1.scrH / 2 + 50;
             else if (select == 3 || select == 4)
                 arrowY = Game1.scrH / 2 - 50;
             else if (select == 5)
                 arrowY = Game1.scrH / 2 - 100;
             else
                 arrowY = Game1.scrH / 2;

             // Left and right follow Update's limits: left hides at index 0, and right hides at
             // the last index or when index + 1 is above numUnlocked. Up hides on row 0, and on
             // slider rows left, right and down all hide.
             bool left = true, right = true, up = true, down = true;
             if (select == 0)
             {
                 up = false;
                 if (currentFace.face == 0)
                     left = false;
                 if (currentFace.face == faces.Length - 1)
                     right = false;
                 else if (currentFace.face + 1 > numUnlocked)
                     right = false;
             }
             else if (select == 1)
             {
                 if (currentFace.mouth == 0)
                     left = false;
                 if (currentFace.mouth == mouths.Length - 1)
                     right = false;
                 else if (currentFace.mouth + 1 > numUnlocked)
                     right = false;
             }
             else if (select == 2)
             {
                 if (currentFace.nose == 0)
                     left = false;
                 if (currentFace.nose == noses.Length - 1)
                     right = false;
                 else if (currentFace.nose + 1 > numUnlocked)
                     right = false;
             }
             else if (select == 3)
             {
                 if (currentFace.eyes == 0)
                     left = false;
                 if (currentFace.eyes == eyes.Length - 1)
                     right = false;
                 else if (currentFace.eyes + 1 > numUnlocked)
                     right = false;
             }
             else if (select == 4)
             {
                 if (currentFace.ears == 0)
                     left = false;
                 if (currentFace.ears == ears.Length - 1)
                     right = false;
                 else if (currentFace.ears + 1 > numUnlocked)
                     right = false;
             }
             else if (select == 5)
             {
                 if (currentFace.hat == 0)
                     left = false;
                 if (currentFace.hat == hats.Length - 1)
                     right = false;
                 else if (currentFace.hat + 1 > numUnlocked)
                     right = false;
             }
             else if (select == 6)
             {
                 if (currentFace.extra == 0)
                     left = false;
                 if (currentFace.extra == extras.Length - 1)
                     right = false;
                 else if (currentFace.extra + 1 > numUnlocked)
                     right = false;
             }
             else if (select > 6)
             {
                 left = false;
                 right = false;
                 down = false;
             }
             // All four arrows use one texture drawn at scale 0.5 and rotated by pi/2 for right,
             // -pi/2 for left, 0 for up and -pi for down, 150 px from the centre.
             if (right)
                 r.AddTex(arrow, 10, new Vector2(Game1.scrW / 2 + 150, arrowY), 0.5f, Color.White, 0.5f, (float)(Math.PI / 2), new Vector2(FaceDesigner.arrow.Width / 2, FaceDesigner.arrow.Height / 2));
             if (left)
                 r.AddTex(arrow, 10, new Vector2(Game1.scrW / 2 - 150, arrowY), 0.5f, Color.White, 0.5f, (float)(-Math.PI / 2), new Vector2(FaceDesigner.arrow.Width / 2, FaceDesigner.arrow.Height / 2));

             if (up)
                 r.AddTex(arrow, 10, new Vector2(Game1.scrW / 2, Game1.scrH / 2 - 150), 0.5f, Color.White, 0.5f, 0, new Vector2(FaceDesigner.arrow.Width / 2, FaceDesigner.arrow.Height / 2));
             if (down)
                 r.AddTex(arrow, 10, new Vector2(Game1.scrW / 2, Game1.scrH / 2 + 150), 0.5f, Color.White, 0.5f, (float)(-Math.PI), new Vector2(FaceDesigner.arrow.Width / 2, FaceDesigner.arrow.Height / 2));
             tip.Draw(r);
            // The slide offsets decay here rather than in Update, 50 per Draw, so an offset of 300
            // or -300 reaches zero after six frames.
            if (horizMove > 0)
                horizMove -= 50;
            else if (horizMove < 0)
                 horizMove += 50;
            if (vertMove > 0)
                vertMove -= 50;
            else if (vertMove < 0)
                vertMove += 50;
        }
    }
}
