/*
 * Tracks left and right rumble levels for one controller: AddVib raises them, and each Update
 * sends the current levels and then decays them.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace Explodimals
{
    class Vibrate
    {
        private float vib1, vib2;
        private PlayerIndex pi;

        public Vibrate(PlayerIndex p)
        {
            vib1 = 0; vib2 = 0;
            pi = p;
        }

        public void Update(float tm) //function for smooth removing of vibration
        {
            float timeMod = 0.04f * tm; // constant time based on deltatime.
            GamePad.SetVibration(pi, vib1, vib2);
            // Decay is 0.04*tm per call, split evenly when both motors are above it; a motor at or
            // below the step drops to zero, and the other then takes the full step.
            if (vib1 > timeMod)
            {

                if (vib2 > timeMod)
                {
                    vib2 -= (timeMod / 2);
                    vib1 -= (timeMod / 2);
                }
                else
                {
                    vib2 = 0; vib1 -= timeMod;
                }
            }
            else
            {
                vib1 = 0;
                if (vib2 > timeMod)
                {

                    vib2 -= timeMod;
                }
                else
                {
                    vib2 = 0;
                }
            }
        }

        /// <summary>
        /// Keeps the larger of the current and requested levels, capped at 1, so overlapping calls
        /// do not add up.
        /// </summary>
        public void AddVib(float vLeft, float vRight)
        {
            vib1 = Math.Max(vib1, vLeft);
            if (vib1 > 1) { vib1 = 1; }
            vib2 = Math.Max(vib2, vRight);
            if (vib2 > 1) { vib2 = 1; }
        }

        public void StopVib()
        {
            vib1 = 0; vib2 = 0;
            GamePad.SetVibration(pi, 0f, 0f);
        }
    }
}
