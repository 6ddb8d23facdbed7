/*
 * Turns keyboard, mouse and gamepad state into one snapshot per frame: a scroll direction, two
 * stick vectors and nine Button objects. Update must run once per frame, because the scroll
 * direction comes from comparing against the value saved on the previous call. Arrow keys or the
 * D-pad drive the left stick, and numpad keys drive the right stick. Only when these add up to
 * zero does the analog thumbstick take over, with Y flipped so that down is positive.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace Explodimals
{
    class Input
    {
        public Vector2 lStick;
        public Vector2 rStick;
        /// <summary>
        /// Always -1, 0 or 1: the direction the wheel moved since the last Update, not how far.
        /// </summary>
        public int scrollWheel;
        private int lastScrollWheel;

        public Button A = new Button(Buttons.A, Keys.A);
        public Button B = new Button(Buttons.B, Keys.B);
        public Button X = new Button(Buttons.X, Keys.X);
        public Button Y = new Button(Buttons.Y, Keys.Y);
        public Button start = new Button(Buttons.Start, Keys.Enter);
        /// <summary>
        /// RT and LT are built from an integer instead of a Buttons value, with Space and Left
        /// Shift as their keys.
        /// </summary>
        public Button RT = new Button(2, Keys.Space);
        public Button LT = new Button(1, Keys.LeftShift);
        public Button LB = new Button(Buttons.LeftShoulder, Keys.LeftControl);
        public Button RB = new Button(Buttons.RightShoulder, Keys.N);

        public void Update(KeyboardState ks, MouseState ms, GamePadState gs, Vector2 scroll)
        {
            if (ms.ScrollWheelValue > lastScrollWheel)
                scrollWheel = 1;
            else if (ms.ScrollWheelValue < lastScrollWheel)
                scrollWheel = -1;
            else
                scrollWheel = 0;
            lastScrollWheel = ms.ScrollWheelValue;

            lStick = new Vector2(0);
            rStick = new Vector2(0);
            // Opposite keys cancel, so Right and Left together give X = 0. Digital diagonals are
            // not normalised; for example, Right+Up gives (1,-1).
            if (ks.IsKeyDown(Keys.Right) || gs.DPad.Right == ButtonState.Pressed)
                lStick.X += 1;
            if (ks.IsKeyDown(Keys.Left) || gs.DPad.Left == ButtonState.Pressed)
                lStick.X -= 1;
            if (ks.IsKeyDown(Keys.Down) || gs.DPad.Down == ButtonState.Pressed)
                lStick.Y += 1;
            if (ks.IsKeyDown(Keys.Up) || gs.DPad.Up == ButtonState.Pressed)
                lStick.Y -= 1;

            // Falls back to the thumbstick whenever the digital result is zero, including when
            // opposite keys cancel.
            if (lStick.Equals(Vector2.Zero))
            {
                lStick = gs.ThumbSticks.Left;
                // Thumbstick Y is positive upward, so it is negated to match the keys, where Down
                // adds +1.
                lStick.Y *= -1;
            }

            if (ks.IsKeyDown(Keys.NumPad6))
                rStick.X += 1;
            if (ks.IsKeyDown(Keys.NumPad4))
                rStick.X -= 1;
            if (ks.IsKeyDown(Keys.NumPad2))
                rStick.Y += 1;
            if (ks.IsKeyDown(Keys.NumPad8))
                rStick.Y -= 1;

            if (rStick.Equals(Vector2.Zero))
            {
                rStick = gs.ThumbSticks.Right;
                rStick.Y *= -1;
            }

            // Each Button updates from the same three states captured this frame.
            A.Update(ks, ms, gs);
            B.Update(ks, ms, gs);
            X.Update(ks, ms, gs);
            Y.Update(ks, ms, gs);
            start.Update(ks, ms, gs);
            RT.Update(ks, ms, gs);
            LT.Update(ks, ms, gs);
            LB.Update(ks, ms, gs);
            RB.Update(ks, ms, gs);
        }
    }
}
