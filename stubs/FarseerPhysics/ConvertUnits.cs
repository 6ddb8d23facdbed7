// A small replacement written for Explodimals, standing in for the Farseer Physics Engine API
// (not Farseer's code): conversion between screen pixels and simulation metres.

using Microsoft.Xna.Framework;

namespace FarseerPhysics
{
    public static class ConvertUnits
    {
        // display = sim * ratio (the game sets 48 pixels per metre).
        private static float displayPerSim = 48f;
        private static float simPerDisplay = 1f / 48f;

        public static void SetDisplayUnitToSimUnitRatio(float displayUnitsPerSimUnit)
        {
            displayPerSim = displayUnitsPerSimUnit;
            simPerDisplay = 1f / displayUnitsPerSimUnit;
        }

        public static float ToSimUnits(float displayUnits)
        {
            return displayUnits * simPerDisplay;
        }

        public static Vector2 ToSimUnits(Vector2 displayUnits)
        {
            return displayUnits * simPerDisplay;
        }

        public static float ToDisplayUnits(float simUnits)
        {
            return simUnits * displayPerSim;
        }

        public static Vector2 ToDisplayUnits(Vector2 simUnits)
        {
            return simUnits * displayPerSim;
        }
    }
}
