/*
 * Turns raw keyboard, mouse and gamepad state into per-frame values for one binding. Each Update
 * call clears hold and pressed. It then sets hold while the input is down, and sets pressed only
 * on the first frame after a release, using ready as the edge latch. The constructor chooses which
 * of four input kinds the binding reads. Setting cancelHold from outside suppresses hold until the
 * input is released, while pressed still fires. Update must run once per frame before hold or
 * pressed are read.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;

namespace Explodimals
{
    class Button
    {
        /// <summary>
        /// True once the input has been seen released; a press only counts while this is true, so
        /// holding the input down yields a single pressed frame.
        /// </summary>
        public bool ready;

        /// <summary>
        /// Selects the branch in Update: 0 key, 1 mouse button, 2 gamepad button or key, 3 trigger
        /// or key.
        /// </summary>
        int type;
        Keys key;
        Buttons gpb;
        int trig;
        int mb;

        /// <summary>
        /// Both are 0 or 1 for digital kinds; for triggers they carry the analog depth from 0 to 1.
        /// </summary>
        public float hold;
        public float pressed;
        public bool cancelHold;

        public Button(Keys k)
        {
            type = 0;
            key = k;
        }

        public Button(Buttons g, Keys k)
        {
            type = 2;
            gpb = g;
            key = k;
        }

        /// <summary>
        /// Mouse binding: n of 1 reads the left button, any other value the right.
        /// </summary>
        public Button(int n)
        {
            type = 1;
            mb = n;
        }

        /// <summary>
        /// Trigger binding: n of 1 reads the left trigger, any other value the right; the key
        /// stands in while the trigger is idle.
        /// </summary>
        public Button(int n,Keys k)
        {
            type = 3;
            trig = n;
            key = k;
        }

        public void Update(KeyboardState ks,MouseState ms,GamePadState gs)
        {
            //Keyboard
            hold = 0;
            pressed = 0;
            if (type == 0)
            {
                if (ks.IsKeyDown(key))
                {
                    if(!cancelHold)
                        hold = 1;
                    if (ready)
                    {
                        pressed = 1;
                    }
                    ready = false;
                }
                else
                {
                    ready = true;
                    cancelHold = false;
                }
            }
            //MouseButton
            else if (type == 1)
            {
                ButtonState bs;
                if (mb == 1)
                {
                    bs = ms.LeftButton;
                }
                else
                {
                    bs = ms.RightButton;
                }
                if (bs == ButtonState.Pressed)
                {
                    if (!cancelHold)
                        hold = 1;
                    if (ready)
                    {
                        pressed = 1;
                    }
                    ready = false;
                }
                else
                {
                    ready = true;
                    cancelHold = false;
                }
            }
            //GamePad
            else if (type == 2)
            {
                if (gs.IsButtonDown(gpb)||ks.IsKeyDown(key))
                {
                    if (!cancelHold)
                        hold = 1;
                    if (ready)
                    {
                        pressed = 1;
                    }
                    ready = false;
                }
                else
                {
                    ready = true;
                    cancelHold = false;
                }
            }
            else if (type == 3)
            {
                float trigState = 0;
                if (trig == 1)
                {
                    trigState = gs.Triggers.Left;
                }
                else
                {
                    trigState = gs.Triggers.Right;
                }
                // The key only counts when the trigger reads exactly zero, so a partly pulled
                // trigger keeps its analog value.
                if (trigState == 0 && ks.IsKeyDown(key))
                {
                    trigState = 1;
                }
                if (trigState > 0)
                {
                    if (!cancelHold)
                        hold = trigState;
                    if (ready)
                    {
                        pressed = trigState;
                    }
                    // The latch only closes past half depth, so a light pull keeps reporting
                    // pressed every frame: at 0.3, pressed is 0.3 each frame until the trigger
                    // passes 0.5 or is released.
                    if (trigState > 0.5)
                    {
                        ready = false;
                    }
                }
                else
                {
                    // Release reopens the latch and clears any cancelled hold.
                    ready = true;
                    cancelHold = false;
                }
            }
        }
    }
}
