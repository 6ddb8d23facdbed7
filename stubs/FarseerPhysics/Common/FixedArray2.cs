// A small replacement written for Explodimals, standing in for the Farseer Physics Engine API
// (not Farseer's code): the two-slot value the game receives contact points in.

namespace FarseerPhysics.Common
{
    public struct FixedArray2<T>
    {
        internal T Value0;
        internal T Value1;
    }
}
