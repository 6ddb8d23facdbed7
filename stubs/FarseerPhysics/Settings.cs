// A small replacement written for Explodimals, standing in for the Farseer Physics Engine API
// (not Farseer's code): the global settings the game writes once when it loads.

namespace FarseerPhysics
{
    public static class Settings
    {
        // Kept for the game to write; this engine always sub-steps fast circles.
        public static bool ContinuousPhysics = true;

        // Kept for the game to write; bodies only sleep when the game sets Awake = false.
        public static bool AllowSleep = true;

        // Contact solver passes per sub-step.
        public static int VelocityIterations = 8;

        // Penetration correction passes per sub-step.
        public static int PositionIterations = 3;
    }
}
